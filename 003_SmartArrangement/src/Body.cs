/*
 * Holds a skeleton of named joints joined by bones, and each bone can carry an ellipsoid volume.
 * Nodes and bones are registered through the Add methods. Each BodyBone constructor also records
 * itself in both end nodes' adjacency lists, and MakeTree walks those lists breadth-first from a
 * chosen root to fill the parent and kid links. A node keeps a working position (pos) and a
 * committed one (oldpos), so TransformOld can be applied repeatedly from the same base until
 * UpdatePos commits. After nodes move, UpdateBoneEllipsoid re-fits every ellipsoid to the new bone
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;
namespace SmartArrangement
{
    public class Body
    {
        public BodyNode root = null;
        public List<BodyNode> nodes = null;
        public List<BodyBone> bones = null;
        public Body()
        {
        }
        /// <summary>
        /// The list is created on the first add, and Contains skips an object already present, so
        /// adding the same node twice keeps one entry; AddBodyBone works the same way.
        /// </summary>
        public void AddBodyNode(BodyNode node)
        {
            if (nodes == null)
                nodes = new List<BodyNode>();
            if(!nodes.Contains(node))
                nodes.Add(node);
        }
        public void AddBodyBone(BodyBone bone)
        {
            if (bones == null)
                bones = new List<BodyBone>();
            if (!bones.Contains(bone))
                bones.Add(bone);
        }

        /// <summary>
        /// Every bone must already have run CreateEllipsoid, because UpdateEllipsoid only
        /// re-orients an existing ellipsoid and never creates one.
        /// </summary>
        public void UpdateBoneEllipsoid()
        {
            foreach (BodyBone bone in bones)
                bone.UpdateEllipsoid();
        }
        
        public void draw(bool skeletonOnly)
        {
            foreach (BodyNode node in nodes)
            {
                node.draw();
            }

            foreach (BodyBone bone in bones)
            {
                bone.draw();
                // Ellipsoids are drawn only in full mode; with skeletonOnly the body shows as
                // joint spheres and bone cylinders.
                if (!skeletonOnly) 
                    bone.ellipsoid.draw();
            }
        }
        /// <summary>
        /// Breadth-first walk in which tag marks a node as reached, so each reachable node gets one
        /// parent: the first node that reached it. Bones that lead back to reached nodes are
        /// skipped. Tags are set here but never cleared, so a second call needs ResetNodesTag
        /// first, or every kid is skipped.
        /// </summary>
        public void MakeTree(BodyNode root)
        {
            this.root = root;
            AssignNodeIndex();
            Queue<BodyNode> queue = new Queue<BodyNode>();
            queue.Enqueue(root);
            root.tag = true;
            while (queue.Count > 0)
            {
                BodyNode node = queue.Dequeue();
                foreach (BodyBone bone in node.adjbones)
                {
                    // A bone has no direction, so the neighbour is whichever end is not the
                    // current node.
                    BodyNode kid = bone.start == node ? bone.end : bone.start;
                    if (kid.tag)
                        continue;

                    kid.parent = node;
                    node.AddKid(kid);

                    queue.Enqueue(kid);
                    kid.tag = true;
                }
            }
        }
        public void ResetNodesTag()
        {
            foreach (BodyNode node in nodes)
                node.tag = false;
        }
        public BodyNode QueryNode(string name)
        {
            BodyNode n = null;
            foreach (BodyNode node in nodes)
            {
                if (node.name == name)
                {
                    n = node;
                    break;
                }
            }
            return n;
        }
        public BodyBone QueryBone(string name)
        {
            BodyBone b = null;
            foreach (BodyBone bone in bones)
            {
                if (bone.name == name)
                {
                    b = bone;
                    break;
                }
            }
            return b;
        }
        /// <summary>
        /// Positions are always computed from oldpos, not pos, so a new call replaces the previous
        /// result instead of compounding it. For example, a call translating by 1 and then a call
        /// translating by 2 leave a node at oldpos plus 2.
        /// </summary>
        public void TransformOld(Matrix4d T)
        {
            Vector3d p;
            foreach (BodyNode node in nodes)
            {
                p = node.oldpos;
                node.pos = (T * new Vector4d(p, 1)).XYZ();
            }
        }

        /// <summary>
        /// Indices follow the order of the nodes list, from 0 to Count - 1.
        /// </summary>
        private void AssignNodeIndex()
        {
            int count = 0;
            foreach (BodyNode node in nodes)
                node.nodeIndex = count++;
        }
    }
    public class BodyBone
    {
        public string name;
        public BodyNode start;
        public BodyNode end;
        public Ellipsoid ellipsoid;
        public double length;
        public double thickness = 0.05;
        public double width = 0.05;
        /// <summary>
        /// Length is measured once, from the node positions at construction, and later node moves
        /// do not change it.
        /// </summary>
        public BodyBone(BodyNode s, BodyNode t)
        {
            start = s;
            end = t;
            length = (s.pos-t.pos).Length();
          
            s.AddAdjBone(this);
            t.AddAdjBone(this);
        }
        /// <summary>
        /// Width and thickness take effect only if set before CreateEllipsoid, which builds once
        /// and returns early on later calls.
        /// </summary>
        public void SetWidth(double w)
        {
            width = w;
        }
        public void SetThickNess(double t)
        {
            thickness = t;
        }
        /// <summary>
        /// Semi-axes are half the bone length along the bone, and width and thickness across it.
        /// For example, a 0.4 bone with default sizes gives a 0.2 x 0.05 x 0.05 ellipsoid.
        /// </summary>
        public void CreateEllipsoid()
        {
            if (ellipsoid != null)
                return;
            ellipsoid = new Ellipsoid();
            ellipsoid.Build(length / 2, width, thickness, 20);
            ellipsoid.Orient(start.pos, end.pos);
        }
        public void UpdateEllipsoid()
        {
            ellipsoid.Orient(start.pos, end.pos);
        }
        public void draw()
        {
            GLUtil.drawCylinder(start.pos,end.pos,0.015,MeshView.materialMall[4]);
        }
    }
    public class BodyNode
    {
        public string name;        
        public Vector3d oldpos;
        public Vector3d pos;
        public int nodeIndex = -1;

        public bool tag = false;
        public BodyNode parent = null;
        public List<BodyBone> adjbones = null;
        public List<BodyNode> kids = null;

        public BodyNode(string name, Vector3d pos)
        {
            this.name = name;
            oldpos = this.pos = pos;
        }
        public void AddAdjBone(BodyBone bone)
        {
            if (adjbones == null)
                adjbones = new List<BodyBone>();
            if (!adjbones.Contains(bone))
                adjbones.Add(bone);
        }
        public void AddKid(BodyNode kid)
        {
            if (kids == null)
                kids = new List<BodyNode>();
            if (!kids.Contains(kid))
                kids.Add(kid);
        }
        /// <summary>
        /// Breadth-first over kids links. The result excludes the node itself, and Contains keeps a
        /// node reached twice from being listed twice.
        /// </summary>
        public List<BodyNode> GetDescendents()
        {
            List<BodyNode> descendents = new List<BodyNode>();
            if (kids != null)
            {      
                Queue<BodyNode> queue = new Queue<BodyNode>();
                BodyNode n;
                foreach (BodyNode kid in kids)
                {
                    n = kid;
                    queue.Enqueue(n);
                }
                while (queue.Count > 0)
                {
                    BodyNode node = queue.Dequeue();
                    if (!descendents.Contains(node))
                        descendents.Add(node);
                    if (node.kids != null)
                    {
                        foreach (BodyNode kid in node.kids)
                        {
                            n = kid;
                            queue.Enqueue(n);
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
        public void draw(System.Drawing.Color c)
        {
            // Converts the 0-255 channels to 0-1 floats with alpha fixed at 1, so R = 255 gives
            // 1.0. The sphere radius is 0.028, against 0.025 in draw().
            float[] material2 = new float[] { c.R / 255.0f, c.G / 255.0f, c.B / 255.0f, 1.0f };
            GLUtil.drawSphere(pos, 0.028, material2);
        }
        /// <summary>
        /// Commits the current position as the new base that TransformOld starts from.
        /// </summary>
        public void UpdatePos()
        {
            oldpos = pos;
        }
    }
}
