/*
 * Models a skeleton as nodes joined by bones and draws it with OpenGL, and also loads an image
 * into a texture and draws it as a quad. A BodyBone registers itself with both end nodes when it
 * is built. Body.MakeTree then walks those links breadth-first from a chosen root to set each
 * node's parent and kids, which GetDescendents later follows. Each bone can carry an ellipsoid
 * that CreateEllipsoid builds once and UpdateBoneEllipsoid re-aims after nodes move, and drawing a
 * Body needs every bone's ellipsoid to exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using MyGeometry;
using Tao.OpenGl;

namespace SmartArrangement
{
    public class Body
    {

        public BodyNode root;

        public List<BodyNode> nodes;
        public List<BodyBone> bones;

        public Body()
        {

        }

        public void AddBodyNode(BodyNode node)
        {
            // The list starts null and is created on first use. Duplicates are matched by
            // reference, since BodyNode does not override Equals, so adding the same node twice
            // keeps one entry.
            if(nodes == null)
            {
                nodes = new List<BodyNode>();
            }
            if(!nodes.Contains(node))
            {
                this.nodes.Add(node);
            }
        }

        public void AddBodyBone(BodyBone bone)
        {
            if (bones == null)
            {
                bones = new List<BodyBone>();
            }
            if (!bones.Contains(bone))
            {
                this.bones.Add(bone);
            }

        }


        /// <summary>
        /// Needs CreateEllipsoid to have run on every bone, since ellipsoid stays null until then.
        /// It re-aims each ellipsoid at its bone's current end positions without changing its size.
        /// </summary>
        public void UpdateBoneEllipsoid()
        {
            foreach(BodyBone bone in bones)
            {
                bone.UpdateEllipsoid();
            }
        }

        /// <summary>
        /// Nodes are drawn first, then each bone's cylinder together with its ellipsoid.
        /// </summary>
        public void draw()
        {
            foreach(BodyNode node in nodes)
            {
                node.draw();
            }

            foreach(BodyBone bone in bones)
            {
                bone.draw();
                bone.ellipsoid.draw();
            }
        }

        /// <summary>
        /// Breadth-first walk from root over bone links. Tags must be cleared first with
        /// ResetNodesTag, because tagged nodes are skipped and the tags stay set afterward. Every
        /// node reached needs at least one bone, since its adjbones list is otherwise null.
        /// </summary>
        public void MakeTree(BodyNode root)
        {

            this.root = root;
            Queue<BodyNode> queue = new Queue<BodyNode>();
            queue.Enqueue(root);
            root.tag = true;
            while(queue.Count > 0)
            {
                BodyNode node = queue.Dequeue();
                foreach(BodyBone bone in node.adjbones)
                {
                    // Bones are undirected here, so the neighbour is whichever end is not the
                    // current node.
                    BodyNode next = (bone.start == node) ? bone.end : bone.start;
                    // Tagging on enqueue rather than on dequeue keeps a node reached by two bones
                    // from getting two parents, so a cyclic bone graph still yields a tree.
                    if(!next.tag)
                    {
                        next.parent = node;
                        node.AddKid(next);
                        queue.Enqueue(next);
                        next.tag = true;
                    }
                }
            }
        }

        public void ResetNodesTag()
        {
            foreach(BodyNode node in nodes)
            {
                node.tag = false;
            }   
        }
    }

    public class BodyBone
    {

        public string name;

        public BodyNode start, end;
        public Ellipsoid ellipsoid;

        public double length;
        public double thickness=0.05;
        public double width = 0.05;

        /// <summary>
        /// Length is fixed from the end positions at construction and is not updated when the nodes
        /// move. The bone adds itself to both nodes' adjacency lists, which MakeTree walks.
        /// </summary>
        public BodyBone(BodyNode s, BodyNode t)
        {
            this.start = s;
            this.end = t;

            this.length = (s.pos - t.pos).Length();
            s.AddAdjBone(this);
            t.AddAdjBone(this);


        }

        public void SetWidth(double w)
        {
            this.width = w;
        }

        public void SetThickNess(double t)
        {
            this.thickness = t;
        }

        /// <summary>
        /// Later calls return early, so width or thickness set afterward leave an existing
        /// ellipsoid unchanged. Half the length is the first size, so a bone of length 0.4 passes
        /// 0.2.
        /// </summary>
        public void CreateEllipsoid()
        {
            if (this.ellipsoid != null) return;
            this.ellipsoid = new Ellipsoid();
            this.ellipsoid.Build(length / 2, width, thickness, 20);
            this.ellipsoid.Orient(this.start.pos, this.end.pos);
        }


        public void UpdateEllipsoid()
        {
            this.ellipsoid.Orient(this.start.pos, this.end.pos);
        }


        public void draw()
        {
            GLUtil.drawCylinder(start.pos, end.pos, 0.015, MeshView.materialMall[4]);    
        }

    }

    public class BodyNode
    {
        public string name;
        public bool tag = false;
        public Vector3d oldpos, pos;
        public BodyNode parent = null;

        public List<BodyBone> adjbones;
        public List<BodyNode> kids;
        
        public BodyNode(string name, Vector3d pos)
        {
            this.name = name;
            this.oldpos = this.pos = pos;
        }

        public void AddAdjBone(BodyBone bone)
        {
            if(adjbones == null)
            {
                adjbones = new List<BodyBone>();
            }
            if(!adjbones.Contains(bone))
            {
                adjbones.Add(bone);
            }
        }

        public void AddKid(BodyNode kid)
        {
            if(kids == null)
            {
                kids = new List<BodyNode>();
            }
            if(!kids.Contains(kid))
            {
                kids.Add(kid);
            }
        }

        /// <summary>
        /// Breadth-first over kids, excluding the node itself, and Contains keeps a node that is
        /// reached twice from being listed twice. With no kids the result is an empty list, not
        /// null.
        /// </summary>
        public List<BodyNode> GetDescendents()
        {
            List<BodyNode> descendents = new List<BodyNode>();
            if(kids != null)
            {
                Queue<BodyNode> queue = new Queue<BodyNode>();
                foreach(BodyNode kid in kids)
                {
                    queue.Enqueue(kid);
                }
                while (queue.Count > 0)
                {
                    BodyNode node = queue.Dequeue();
                    if (!descendents.Contains(node))
                    {
                        descendents.Add(node);
                    }
                    if (node.kids != null)
                    {
                        foreach (BodyNode kid in node.kids)
                        {
                            queue.Enqueue(kid);
                        }
                    }
                }
            }
            return descendents;
        }

        public void draw()
        {
            GLUtil.drawSphere(pos, 0.025, MeshView.materialMall[1]);
        }

        /// <summary>
        /// Channels are scaled from 0–255 to 0–1, so R = 255 gives 1.0, and alpha is fixed at 1.
        /// The radius is 0.028, against 0.025 in draw().
        /// </summary>
        public void draw(Color c)
        {
            float[] color = new float[] { c.R / 255f, c.G / 255f, c.B / 255f, 1.0f };
            GLUtil.drawSphere(pos, 0.028, color);
        }

        public void UpdatePos()
        {
            this.oldpos = this.pos;
        }
    }

    /// <summary>
    /// textureid stays null until Load runs, and draw returns early before then.
    /// </summary>
    public class TextureImage
    {
        private Bitmap image;
        public uint[] textureid = null;

        private int imgchannel = 4;

        public void Load(string file)
        {
            image = new Bitmap(file);
            CreateGLTxture();
        }

        public double Width { get { return image.Width; } }
        public double Height { get { return image.Height; } }

        /// <summary>
        /// Needs a current OpenGL context. The new texture is bound, filled from the RGBA buffer
        /// with internal format 4, and set to linear filtering and edge clamping.
        /// </summary>
        private void CreateGLTxture()
        {
            byte[] data = this.Image2Texture(image);
            textureid = new uint[1];
            Tao.OpenGl.Gl.glGenTextures(1, textureid);

            Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, textureid[0]);

            Tao.OpenGl.Gl.glTexImage2D(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0, 4, image.Width, image.Height, 0, Tao.OpenGl.Gl.GL_RGBA, Tao.OpenGl.Gl.GL_UNSIGNED_BYTE, data);

            Tao.OpenGl.Gl.glTexParameteri(Tao.OpenGl.Gl.GL_TEXTURE_2D, Tao.OpenGl.Gl.GL_TEXTURE_MIN_FILTER, Tao.OpenGl.Gl.GL_LINEAR);
            Tao.OpenGl.Gl.glTexParameteri(Tao.OpenGl.Gl.GL_TEXTURE_2D, Tao.OpenGl.Gl.GL_TEXTURE_MAG_FILTER, Tao.OpenGl.Gl.GL_LINEAR);
            Tao.OpenGl.Gl.glTexParameteri(Tao.OpenGl.Gl.GL_TEXTURE_2D, Tao.OpenGl.Gl.GL_TEXTURE_WRAP_S, Tao.OpenGl.Gl.GL_CLAMP_TO_EDGE);
            Tao.OpenGl.Gl.glTexParameteri(Tao.OpenGl.Gl.GL_TEXTURE_2D, Tao.OpenGl.Gl.GL_TEXTURE_WRAP_T, Tao.OpenGl.Gl.GL_CLAMP_TO_EDGE);
            Tao.OpenGl.Gl.glTexParameteri(Tao.OpenGl.Gl.GL_TEXTURE_2D, Tao.OpenGl.Gl.GL_TEXTURE_WRAP_R, Tao.OpenGl.Gl.GL_CLAMP_TO_EDGE);

        }

        /// <summary>
        /// Draws a quad from (0,0) to the image's width and height in the current coordinates, with
        /// texture corner (0,0) on vertex (0,0), in GL_BLEND environment mode. Texturing is turned
        /// off again at the end.
        /// </summary>
        public void draw()
        {
            if (image == null) return;
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_TEXTURE_2D);

            Tao.OpenGl.Gl.glTexEnvi(Tao.OpenGl.Gl.GL_TEXTURE_ENV, Tao.OpenGl.Gl.GL_TEXTURE_ENV_MODE, Tao.OpenGl.Gl.GL_BLEND);			
            Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, textureid[0]);

            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
            Tao.OpenGl.Gl.glTexCoord2d(0, 0);
            Tao.OpenGl.Gl.glVertex2d(0, 0);

            Tao.OpenGl.Gl.glTexCoord2d(1, 0);
            Tao.OpenGl.Gl.glVertex2d(image.Width, 0);

            Tao.OpenGl.Gl.glTexCoord2d(1, 1);
            Tao.OpenGl.Gl.glVertex2d(image.Width, image.Height);

            Tao.OpenGl.Gl.glTexCoord2d(0, 1);
            Tao.OpenGl.Gl.glVertex2d(0, image.Height);
            Tao.OpenGl.Gl.glEnd();

            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
        }

        /// <summary>
        /// Pixel (x, y) starts at byte (y*width + x)*4, so in a 2x2 image pixel (1, 1) starts at
        /// byte 12. Only R, G and B are written, so each fourth byte stays zero.
        /// </summary>
        private byte[] Image2Texture(Bitmap image)
        {
            int width = image.Width;
            int height = image.Height;

            byte[] dataByte = new byte[(width + 1) * (height + 1) * imgchannel];

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    int pos = (y * width + x) * imgchannel;
                    Color c = image.GetPixel(x, y);
                    dataByte[pos] = c.R;
                    dataByte[pos + 1] = c.G;
                    dataByte[pos + 2] = c.B;
                }
            }

            return dataByte;
        }
    }
}
