/*
 * Draws the mesh view's 3D scene with OpenGL and exports what it shows as screen captures, image
 * montages, combined OBJ meshes with per-face segment labels, batch command lines and box files.
 * Render3dScene reads shared view state: the mesh record, the components, the current graph, the
 * selections and the display flags. The capture routines set those flags, call Refresh so the
 * control repaints, then read the framebuffer through ScreenCapture into an image file. The
 * segmentation exports group leaf nodes by segment or cluster, join their meshes with shifted face
 * indices, and write a .seg file with one label per face in the same order. The folder utilities
 * rename and copy captured images into numbered subfolders, and MakeBigImage tiles them into
 * montages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MyGeometry;
using MyGeometry.Voronoi;
using Microsoft.Xna.Framework.Input;
using MyGeometry.Fitting;
using Tao.OpenGl;
using System.Runtime.InteropServices;
using System.Drawing;
using KdUtils.Geometry;
using KdUtils.Util;
using Inference;
using Inference.Learning;
using Inference.Core;
using Inference.LP;
using KdUtils.Clustering;
using Alvimex.Clustering;
using KdUtils.Sampling;
using CGConsistencyNamedSpace;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.UI;
using HeuristicLab.Optimization;
using SmartArrangement;
using Tao.Platform.Windows;
using MrfSolver;
using MrfSolver.Structures;
using MyAlgorithms;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;
namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// 
        /// the 3d rendering 
        /// </summary>
        void Render3dScene()
        {
            // Each frame first applies the trackball matrix, then draws one of two branches: the
            // mesh record with its components when a mesh is loaded, otherwise the current
            // component graph. Overlays that apply in every mode are drawn last, before the matrix
            // stack is unwound.
            InitMatrix();

            // The trackball rotation is composed with the current model transformation. The
            // product is transposed because glMultMatrixd reads its 16 values in column-major
            // order.
            MyGeometry.Matrix4d projectmatrix = ball.GetMatrix() * currTransformation;
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glMultMatrixd(projectmatrix.Transpose().ToArray()); 
            // Filled polygons are depth-offset by the current polygon-offset factors, so outlines
            // and proxies drawn at the same depth stay visible on top of faces.
            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
            if (meshRecord != null && meshRecord.Mesh != null)
            {
               
                // The whole mesh is drawn first with its own colours, then each component is drawn
                // over it in its palette colour.
                DrawFlatShaded_Color(meshRecord.Mesh);
                if (this.meshComponents != null)
                {
                    foreach (MeshComponent meshcomp in this.meshComponents)
                    {
                        // ShowSolidMesh chooses opaque flat shading; when it is off, components
                        // are blended transparently so hidden parts show through.
                        if (!ShowSolidMesh)
                        {
                            DrawTransparent(meshcomp.mesh, colorMall[meshcomp.colorIdx]);
                        }
                        else
                        {
                            DrawFlatShaded(meshcomp.mesh, colorMall[meshcomp.colorIdx]);
                        }
                    }
                }
                // Edge-editing highlights appear only in this mode: the hovered component in lime,
                // the source box in yellow and the target box in rosy brown, with the graph drawn
                // on top.
                if (currentMode == EnumOperationMode.AddRelationGraphEdge)
                {
                    if (selectcomponent != null)
                    {
                        DrawFlatShaded(selectcomponent.mesh, Color.Lime);
                    }
                    if (sourcecomponent != null)
                    {
                        DrawProxy3D(sourcecomponent.boundingBox, Color.Yellow, 1.0f);
                    }
                    if (targetcomponent != null)
                    {
                        DrawProxy3D(targetcomponent.boundingBox, Color.RosyBrown, 1.0f);
                    }
                    if (componentGraph != null)
                    {
                        DrawComponentGraphFlat();
                    }
                }
                // The previous circle fit is outlined in red and the current one in lime, so the
                // two can be compared.
                if (prevFitCircle != null)
                {
                    DrawPolygon_Transparent(prevFitCircle.plg, Color.Red, 1.0f);
                }
                if (currFitCircle != null)
                {
                    DrawPolygon_Transparent(currFitCircle.plg, Color.Lime, 1.0f);
                }

                // Candidate circle centres are drawn as 2-pixel points, and the point size is
                // reset to 1 afterwards so later point drawing is not enlarged.
                if (tmp_circles != null)
                {
                    Gl.glPointSize(2.0f);
                    Gl.glBegin(Gl.GL_POINTS);
                    foreach (Circle3D c in tmp_circles)
                    {
                        Gl.glVertex3d(c.center.x, c.center.y, c.center.z);
                    }
                    Gl.glEnd();
                    Gl.glPointSize(1.0f);
                }
            }
            else if (currgraph != null)
            {
                // The palette index wraps with modulo, so graphs with more nodes than colours
                // reuse colours. For example, with a palette of 10, the twelfth node (index 11)
                // gets colour 1.
                int index = 0;
                foreach (ComponentGraphNode node in currgraph.nodes)
                {
                    Color col = colorMall[index++ % colorMall.Length];

                    // Ground-contact nodes override their palette colour with red.
                    if (node.meshComponent.isgroundcontact)
                    {
                        col = Color.Red;
                    }
                    if (!ShowSolidMesh)
                    {
                        DrawTransparent(node.meshComponent.mesh, col);
                    }
                    else
                    {
                        DrawFlatShaded(node.meshComponent.mesh, col);
                    }
                }
                // Each contact is a small lime sphere. The selected contact gets a larger gold
                // sphere drawn afterwards, so it encloses and covers its lime one.
                if (currgraph.contacts != null)
                {
                    foreach (Contact c in currgraph.contacts)
                    {
                        DrawSphere(c.pos, 0.015, Color.Lime);
                    }
                    if (selectedContact != null)
                    {
                        DrawSphere(selectedContact.pos, 0.023, Color.Gold);
                    }
                }
            }

            // Component proxies are drawn whichever branch ran, as long as components exist.
            if (ShowComponentProxy && meshComponents != null)
            {
                foreach (MeshComponent meshcomp in meshComponents)
                {
                    DrawProxy_Transparent(meshcomp.proxy, colorMall[meshcomp.colorIdx], 1.0f);
                }
            }

            // Selected components are drawn in orange-red after everything else in their pass, so
            // they cover the colours drawn earlier.
            foreach (MeshComponent meshcomp in selectedMeshComponents)
            {
                DrawFlatShaded(meshcomp.mesh, Color.OrangeRed);
            }

            // The rubber-band rectangle is shown only while the mouse button is held, and only in
            // the three modes that select by rectangle.
            if (currentMode == EnumOperationMode.ComponentGrouping
                || currentMode == EnumOperationMode.SpecifyContacts
                || currentMode == EnumOperationMode.FitCircle3D )                  //selectrect drawing
            {
                if (isMouseDown)
                {
                    DrawSelectionRect();
                }
            }

           
           

            // The ground grid, sample points, ellipsoid and body model are drawn in every mode,
            // inside the same trackball transform.
            DrawGroundGrid(); 
            if(samplepoints != null)
            {
                DrawPoints(samplepoints, Color.Red);
            }
            // ellipsoid test
            if (ellipsoid != null)
            {
                ellipsoid.draw();
            }

            //anthropometric mode
            if (humanbody != null)
            {
                humanbody.draw();
            }

            if (selectedBodyNode != null)
            {
                selectedBodyNode.draw(Color.Yellow);
            }

            Gl.glPopMatrix();

            // No push in this method matches this second pop, so it removes a matrix pushed before
            // Render3dScene's own push. Pushes and pops in the frame setup must stay balanced with
            // it.
            Gl.glPopMatrix();
        }

        /// <summary>
        /// The projector is constructed while the trackball transform is on the stack and is popped
        /// right after. Whatever matrix state its constructor reads therefore includes that
        /// transform. In orthographic mode it is built from the stack as it stands.
        /// </summary>
        public void ObtainGLProjector()
        {
            if (!useGLOrthoProjection)
            {
                Gl.glPushMatrix();
                MyGeometry.Matrix4d projectmatrix = ball.GetMatrix() * currTransformation;
                Gl.glMultMatrixd(projectmatrix.Transpose().ToArray());
                glProjector = new OpenGLProjector();
                Gl.glPopMatrix();
            }
            else
            {
                glProjector = new OpenGLProjector();
            }
        }

        /// <summary>
        /// capture a screen
        /// </summary>

        public void ScreenCaptureDefault()
        {
            // Captures the preset capture rectangle to a fixed output file.
            ScreenCapture(screenCapRect, "d:\\\\cap1.jpg");
        }

        /// <summary>
        /// Truncating both sizes to multiples of 4 makes each BGR row width*3 bytes, itself a
        /// multiple of 4. OpenGL's default pack alignment then adds no row padding, and the buffer
        /// matches the image layout exactly. For example, 802 becomes 800, giving rows of 2400
        /// bytes.
        /// </summary>
        public void ScreenCapture(Rectangle rect, string file)
        {
            int width = rect.Width;
            int height = rect.Height;
            width = width - width % 4;
            height = height - height % 4;
            // in windows, the byte stream pads every line to the multiple of four.
            this.Refresh();
            // Repainting before the read makes the framebuffer hold the view as the caller's newly
            // set flags describe it.
            this.Refresh();
            // Three bytes per pixel match the GL_BGR, unsigned-byte format requested below.
            Byte[] buffBack = new Byte[width * height * 3];
            
            // capture the screen. 
            Gl.glReadPixels(rect.X, rect.Y, width, height, Gl.GL_BGR, Gl.GL_UNSIGNED_BYTE, buffBack);

            Image<Bgr, byte> img = new Image<Bgr, byte>(width, height);
            img.Bytes = buffBack;
            // glReadPixels fills rows from the bottom of the window upward, so the image is
            // flipped vertically before saving.
            img = img.Flip(Emgu.CV.CvEnum.FLIP.VERTICAL);
            img.Save(file);
            Program.OutputText("saved screen cap file to " + file, true);
            
        }
        /// <summary>
        /// record the result meshes
        /// </summary>
        public void RecordResultSequence()
        {
            // Although the null check is on the batch list, only currentComponentGraph is
            // captured.
            if (currGraphs2Process == null)
            {
                return;
            }

            
            string st = "D:\\Latex\\discoverArrangements\\paper\\experimental_figures\\results\\";
            // add semantics 
            st += opt.ClassName;
            if (!System.IO.Directory.Exists(st))
            {
                System.IO.Directory.CreateDirectory(st);
            }
            st += "\\";

            ComponentGraph graph = currentComponentGraph;
            
            this.Refresh();
            
            // Dropping the last four characters removes a three-letter extension with its dot. For
            // example, "table03.obj" gives the folder name "table03".
            string folder = st + graph.objfilename.Substring(0, graph.objfilename.Length - 4);
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }

            string file = folder + "\\" + opt.ClassName.ToString().ToLower() + "_" + graph.objfilename.Substring(0, graph.objfilename.Length - 4) + "_1.png";
            // Five shots are taken in a fixed order. Each sets a display flag, repaints, captures,
            // then clears the flag: 1 shows the original components, 2 the cluster colours, 3 the
            // default view.
            showOriginalComponents = true;
            this.Refresh();
            this.ScreenCapture(screenCapRect, file);
            showOriginalComponents = false;

            string file2 = folder + "\\" + opt.ClassName.ToString().ToLower() + "_" + graph.objfilename.Substring(0, graph.objfilename.Length - 4) + "_2.png";
            ShowClusterColor = true;
            this.Refresh();
            this.ScreenCapture(screenCapRect, file2);
            ShowClusterColor = false;

            string file3 = folder + "\\" + opt.ClassName.ToString().ToLower() + "_" + graph.objfilename.Substring(0, graph.objfilename.Length - 4) + "_3.png";
            this.Refresh();
            this.ScreenCapture(screenCapRect, file3);

            string file4 = folder + "\\" + opt.ClassName.ToString().ToLower() + "_" + graph.objfilename.Substring(0, graph.objfilename.Length - 4) + "_4.png";
            // showFinalArrangement stays on for shot 5, which turns the model off, so shot 5 shows
            // the arrangement alone. Both flags are restored afterwards.
            showFinalArrangement = true;
            this.Refresh();
            this.ScreenCapture(screenCapRect, file4);

            string file5 = folder + "\\" + opt.ClassName.ToString().ToLower() + "_" + graph.objfilename.Substring(0, graph.objfilename.Length - 4) + "_5.png";
            showModel = false;
            this.Refresh();
            this.ScreenCapture(screenCapRect, file5);

            showModel = true;
            showFinalArrangement = false;
            this.Refresh();

            Program.OutputText("capture done", true);
        }

        /// <summary>
        /// Writes one plain capture, then one image per PA and one per SPA. Each is shown by
        /// setting currPA or currSPA and repainting before the capture. Files are numbered from 1
        /// within each kind.
        /// </summary>
        public void GeneratePASPASequence()
        {
            if (currGraphs2Process == null)
            {
                return;
            }

            string st = "D:\\Latex\\discoverArrangement\\paper\\experimental_figures\\video_figs\\";
            
            ComponentGraph graph = currentComponentGraph;

            this.Refresh();

            string folder = st + graph.objfilename.Substring(0, graph.objfilename.Length - 4);
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }

            folder = folder + "\\";


            string file = folder + "1.png";
            
            this.Refresh();
            this.ScreenCapture(screenCapRect, file);


            ShowPA = true;
            // The arrangements are computed on demand only when allSPAs is still null; otherwise
            // the lists already on the graph are reused.
            if (graph.allSPAs == null)
            {
                graph.GetAllSpatialPartArrangements();

            }
            this.Refresh();
            int index = 1;
            foreach (PA pa in graph.allPAs)
            {
                // The current item must be set before Refresh, because the renderer reads it to
                // decide what to draw in the captured frame.
                currPA = pa;
                this.Refresh();
                string tmp = folder  + "pa_" + index++ + ".png";
                this.ScreenCapture(screenCapRect, tmp);
            }
            // Clearing currPA and ShowPA before the SPA pass keeps the two kinds from appearing in
            // the same capture.
            currPA = null;
            ShowPA = false;

            ShowSPA = true;
            if (graph.allSPAs == null)
            {
                graph.GetAllSpatialPartArrangements();

            }
            this.Refresh();
            index = 1;
            foreach (SPA spa in graph.allSPAs)
            {
                currSPA = spa;
                this.Refresh();
                string tmp = folder  + "spa_" + index++ + ".png";
                this.ScreenCapture(screenCapRect, tmp);
            }
            ShowSPA = false;
            currSPA = null;
            this.Refresh();


            Program.OutputText("capture done", true);
        }

        /// <summary>
        /// generate segmentation sequences for each of the example mesh
        /// </summary>
        public void GenerateSegmentationSequence()
        {
            
            // Unlike RecordResultSequence, this walks every graph in the batch, makes each current
            // in turn, and writes one image per graph named after its OBJ file.
            if (currGraphs2Process == null)
            {
                return;
            }
            string st = "D:\\Latex\\discoverArrangement\\paper\\experimental_figures\\segmentations\\";
            
            foreach (ComponentGraph graph in currGraphs2Process)
            {
                currentComponentGraph = graph;
                this.Refresh();
                // 1) shot original picture
                string folder =  st + graph.objfilename.Substring(0, graph.objfilename.Length - 4);
                string file = folder + ".png";

                showOriginalComponents = true;
                this.Refresh();
                this.ScreenCapture(screenCapRect, file);
                showOriginalComponents = false;
               
               
            }
            Program.OutputText("capture done", true);
        }

        /// <summary>
        /// Builds one mesh from the cuboid meshes of the current graph's leaf nodes, grouped by the
        /// 1-based segmentIndex that SetSegmentationIndex assigns. It then writes a parallel .seg
        /// file with one segment label per face.
        /// </summary>
        public void SaveCurrentMeshWithSegmentation()
        {
            if (currentComponentGraph == null)
            {
                Program.OutputText("cannot save segmentation info.", true);
                return;
            }
            int nsegments = -1;
            // nsegments ends as the largest segmentIndex. It stays -1 when there are no nodes or
            // every node is unlabelled, and the method stops.
            foreach (ComponentGraphNode node in currentComponentGraph.nodes)
            {
                if (nsegments < node.segmentIndex)
                {
                    nsegments = node.segmentIndex;
                }
            }
            if (nsegments < 0)
            {
                Program.OutputText("not segmentation info.", true);
                return;
            }


            // organize segmentation info


            List<ComponentGraphNode>[] nodegroups = new List<ComponentGraphNode>[nsegments];
            for (int idx = 0; idx < nsegments; idx++)
            {
                nodegroups[idx] = new List<ComponentGraphNode>();
            }

            foreach (ComponentGraphNode node in currentComponentGraph.nodes)
            {
                if (node.segmentIndex > -1)
                {
                    // A node labelled k goes to group k-1. Its leaves are added rather than the
                    // node itself, so a labelled group node contributes all of its leaf meshes.
                    // For example, labels {1, 2, 2, 3} give three groups, and both label-2 nodes
                    // land in group 1.
                    nodegroups[node.segmentIndex - 1].AddRange(node.GetLeafNodes());
                }
            }

            // save meshes of different leaves together
            List<Mesh> meshes = new List<Mesh>();
            List<int> segs = new List<int>();

            // Labels are written in group order starting at 1, so they match the original 1-based
            // segment indices. A group with no nodes still uses up a label but adds no faces.
            int segidx = 1;
            int facecount;
            foreach (List<ComponentGraphNode> nodesgroups in nodegroups)
            {
                facecount = 0;
                foreach (ComponentGraphNode node in nodesgroups)
                {
                    Mesh mesh = node.cuboidMeshComponent.mesh;
                    meshes.Add(mesh);
                    // The face count is summed per group so that exactly that many copies of the
                    // group's label are appended. Line i of the .seg file then labels face i of
                    // the combined mesh.
                    facecount += mesh.FaceCount;
                }
                // add segmentation index for faces
                for (int fi = 0; fi < facecount; fi++)
                {
                    segs.Add(segidx);
                }
                segidx++;
            }

            // Vertex positions are concatenated in the same mesh order as the faces below. The
            // offsets then stay consistent with the positions.
            List<double> totalvex = new List<double>();
            foreach (Mesh mesh in meshes)
            {
                totalvex.AddRange(mesh.VertexPos);
            }
            List<int> totalface = new List<int>();
            // Each mesh's face indices are shifted by the vertex count of all meshes before it.
            // For example, with three 8-vertex meshes, local index 0 becomes 0, 8 and 16.
            int offset = 0;
            foreach (Mesh mesh in meshes)
            {
                foreach (int fidx in mesh.FaceIndex)
                {
                    totalface.Add(fidx + offset);
                }
                offset += mesh.VertexCount;
            }

            string file = currentComponentGraph.meshfile;
            // The name is taken between the last backslash and the last dot. If there is no
            // backslash, LastIndexOf returns -1 and ss becomes 0. For example, "models\\bed2.obj"
            // yields "bed2".
            int ss = file.LastIndexOf('\\') + 1;
            int ee = file.LastIndexOf('.');
            string nopath = file.Substring(ss, ee - ss);
            string folder = ".\\res\\" + opt.ClassName;
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            file = folder + "\\" + nopath;
            // The "_g" suffix marks this export. The arrangement export uses "_i", and the batch
            // file pairs the two.
            string meshFilePath = file + "_g.obj";

            Mesh m = new Mesh(totalvex, totalface);
            StreamWriter sw = new StreamWriter(meshFilePath);
            m.Write(sw);
            sw.Close();
            Program.OutputText("saved to mesh file " + meshFilePath, true);

            string segFilePath = file + "_g.seg";
            sw = new StreamWriter(segFilePath);
            foreach (int si in segs)
            {
                sw.WriteLine(si);
            }
            sw.Close();
            Program.OutputText("saved to seg file " + segFilePath, true);
            // Resets the running label, so the next labelling session with SetSegmentationIndex
            // starts again at segment 1.
            currSegmentIndex = 1;

        }
        /// <summary>
        /// Gives every selected node the current label and the palette colour at that index, then
        /// advances the label. Successive calls therefore mark segments 1, 2, 3 and so on, and the
        /// label must stay below the palette length.
        /// </summary>
        public void SetSegmentationIndex()
        {
            foreach (ComponentGraphNode node in selectedPANodes)
            {
                node.segmentIndex = currSegmentIndex;
                node.color = colorMall[currSegmentIndex];
            }
            currSegmentIndex++;
            
            selectedPANodes.Clear();
        }

        /// <summary>
        /// Same as the parameterless overload, but uses the given label and leaves currSegmentIndex
        /// unchanged, so an existing segment can be extended.
        /// </summary>
        public void SetSegmentationIndex(int index)
        {
            foreach (ComponentGraphNode node in selectedPANodes)
            {
                node.segmentIndex = index;
                node.color = colorMall[index];
            }
            selectedPANodes.Clear();
        }

        /// <summary>
        /// 将当前arrangement的布局保存为一幅mesh，以及对应的component级别的segmentation
        /// </summary>
        public void SaveCurrentArrangement2MeshAndSegmentation()
        {

            // For each graph in the batch, nodes are grouped by clusterId (0-based), and their
            // leaf cuboid meshes are merged into one "_i" OBJ with a matching "_i" .seg file.
            if (currGraphs2Process == null)
            {
                return;
            }



            foreach (ComponentGraph graph in currGraphs2Process)
            {
                int nsegments = -1;
                foreach (ComponentGraphNode node in graph.original_nodes)
                {// original_nodes contains segmentation information
                    // The highest clusterId is read from original_nodes, but the nodes are grouped
                    // from graph.nodes below. Every clusterId in nodes must therefore be no larger
                    // than that maximum.
                    if (nsegments < node.clusterId)
                    {
                        nsegments = node.clusterId;
                    }
                }
                if (nsegments < 0)
                {
                    Program.OutputText("no segmentation info. for " + graph.meshfile, true);
                    // This returns rather than continues, so graphs after one with no cluster data
                    // are not written.
                    return;
                }


                // organize segmentation info

                List<ComponentGraphNode>[] nodegroups = new List<ComponentGraphNode>[nsegments + 1];
                // Cluster ids are 0-based, so nsegments+1 groups are needed. For example, ids {0,
                // 1, 3} give four groups; group 2 is empty, and label 3 appears in the .seg file
                // with no faces.
                for (int idx = 0; idx < nsegments + 1; idx++)
                {
                    nodegroups[idx] = new List<ComponentGraphNode>();
                }

                foreach (ComponentGraphNode node in graph.nodes)
                {
                    if (node.clusterId > -1)
                    {
                        nodegroups[node.clusterId].AddRange(node.GetLeafNodes());
                    }
                }

                // save meshes of different leaves together
                List<Mesh> meshes = new List<Mesh>();
                List<int> segs = new List<int>();

                int segidx = 1;
                int facecount;
                foreach (List<ComponentGraphNode> nodesgroups in nodegroups)
                {
                    facecount = 0;
                    foreach (ComponentGraphNode node in nodesgroups)
                    {
                        Mesh mesh = node.cuboidMeshComponent.mesh;
                        meshes.Add(mesh);
                        facecount += mesh.FaceCount;
                    }
                    // add segmentation index for faces
                    for (int fi = 0; fi < facecount; fi++)
                    {
                        segs.Add(segidx);
                    }
                    segidx++;
                }

                List<double> totalvex = new List<double>();
                foreach (Mesh mesh in meshes)
                {
                    totalvex.AddRange(mesh.VertexPos);
                }
                List<int> totalface = new List<int>();
                int offset = 0;
                // As in the "_g" export, face indices are offset by the vertices of all earlier
                // meshes, in the same order as the labels.
                foreach (Mesh mesh in meshes)
                {
                    foreach (int fidx in mesh.FaceIndex)
                    {
                        totalface.Add(fidx + offset);
                    }
                    offset += mesh.VertexCount;
                }


                // pathname
                string file = graph.meshfile;
                int ss = file.LastIndexOf('\\') + 1;
                int ee = file.LastIndexOf('.');
                string nopath = file.Substring(ss, ee - ss);
                string folder = ".\\res\\" + opt.ClassName;
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                file = folder + "\\" + nopath;
                string meshFilePath = file + "_i.obj";

                // write out files
                Mesh m = new Mesh(totalvex, totalface);
                StreamWriter sw = new StreamWriter(meshFilePath);
                m.Write(sw);
                sw.Close();
                Program.OutputText("saved to mesh file " + meshFilePath, true);

                string segFilePath = file + "_i.seg";
                sw = new StreamWriter(segFilePath);
                foreach (int si in segs)
                {
                    sw.WriteLine(si);
                }
                sw.Close();
                Program.OutputText("saved to seg file " + segFilePath, true);
                
            }

        }

        /// <summary>
        /// Writes one evaluation command per graph of the current class. Each command pairs that
        /// model's "_g" and "_i" OBJ and .seg files with a text file named after the class.
        /// </summary>
        public void GenerateBatFileforCurrentClass()
        {
            List<ComponentGraph> graphs = new List<ComponentGraph>();
            string cname = opt.ClassName.ToString().ToLower();

            foreach (ComponentGraph graph in spatialgraphs)
            {
                // The graph's class name is compared against the lowercased enum name, so the
                // class names stored on graphs must be lowercase.
                if (graph.classname == cname)
                {
                    graphs.Add(graph);
                }
            }

            // For bikes, only the graphs at positions 0, 6, 8 and 10 of the filtered list are
            // kept, which needs at least 11 matching graphs.
            if(opt.ClassName == ClassName.BIKE)
            {
                List<ComponentGraph> tmp = new List<ComponentGraph>();
                tmp.Add(graphs[0]);
                tmp.Add(graphs[6]);
                tmp.Add(graphs[8]);
                tmp.Add(graphs[10]);
                graphs = tmp;
            }

            // The batch file goes into the per-class folder that the save methods create; this
            // method does not create it.
            string file = ".\\res\\" + opt.ClassName + "\\" + opt.ClassName.ToString().ToLower() + ".bat";
            StreamWriter sw = new StreamWriter(file);
           
            foreach (ComponentGraph graph in graphs)
            {
                string objfilename = graph.objfilename;
                // The extension is stripped at the last dot, so names of any extension length work
                // here.
                objfilename = objfilename.Substring(0, objfilename.LastIndexOf('.'));
                sw.WriteLine("arrangement_eval " + objfilename + "_g.obj " + objfilename + "_g.seg " + objfilename + "_i.obj " + objfilename + "_i.seg " + opt.ClassName + ".txt");
            }
            sw.Close();
            Program.OutputText("saved to file " + file, true);
        }

        // rename images
        public void RenameImages()
        {
            // Walks two folder levels, a class folder and then its case folders. It prefixes each
            // image with "class_case_", so "1.png" in case "07" of class "sofa" becomes
            // "sofa_07_1.png". Running it again adds the prefix a second time.
            string rootpath = "D:\\Latex\\discoverArrangement\\paper\\figures\\results\\";
            string[] roots = System.IO.Directory.GetDirectories(rootpath);
            foreach (string root in roots)
            {
                int begin = root.LastIndexOf('\\');
                string foldername = root.Substring(begin + 1, root.Length - begin - 1);


                string[] caseroots = System.IO.Directory.GetDirectories(root);

                foreach (string caseroot in caseroots)
                {
                    begin = caseroot.LastIndexOf('\\');
                    string casename = caseroot.Substring(begin + 1, caseroot.Length - begin - 1);
                    string[] imgs = System.IO.Directory.GetFiles(caseroot);

                    foreach (string img in imgs)
                    {
                        begin = img.LastIndexOf('\\');
                        string imgname = img.Substring(begin + 1, img.Length - begin - 1);

                        string nimgpath = caseroot + "\\" + foldername + "_" + casename + "_" + imgname;
                        System.IO.File.Move(img, nimgpath);
                    }
                }
            }
        }
        /// <summary>
        /// 本方法从特定文件路径，将各层级目录下的文件放到统一的路径中去，方便制作视频
        /// </summary>
        public void CreateTmpDirectories()
        {

            // For each class folder, this recreates subfolders "1" to "5", then copies the n-th
            // image of every case folder into subfolder n, so each subfolder collects the same
            // shot across all cases.
            Program.OutputText("creating temp directories ...", true);
            string rootpath = "D:\\Latex\\discoverArrangement\\paper\\experimental_figures\\results\\";
            string[] roots = System.IO.Directory.GetDirectories(rootpath);
            string[] imgs;
            foreach (string root in roots)
            {
                imgs = System.IO.Directory.GetDirectories(root);
                string[] tmpRootPaths;
                tmpRootPaths = new string[5];
                int begin = root.LastIndexOf('\\');
                string rootname = root.Substring(begin + 1, root.Length - begin - 1);
                List<string> imglist = new List<string>();
                imglist.AddRange(imgs);

                for (int idx = 0; idx < 5; idx++)
                {
                    tmpRootPaths[idx] = root + "\\" + (idx + 1);
                    // Existing numbered folders are deleted along with their contents, so every
                    // run starts empty. They are also removed from the case list so they are not
                    // read as cases.
                    if (System.IO.Directory.Exists(tmpRootPaths[idx]))
                    {
                        System.IO.Directory.Delete(tmpRootPaths[idx], true);
                        imglist.Remove(tmpRootPaths[idx]);
                    }
                    System.IO.Directory.CreateDirectory(tmpRootPaths[idx]);

                }

                imgs = imglist.ToArray();
                foreach (string imgroot in imgs)
                {
                    begin = imgroot.LastIndexOf('\\');
                    string imgrootname = imgroot.Substring(begin + 1, imgroot.Length - begin - 1);
                    // copy the five pictures. 

                    string[] imagenames = System.IO.Directory.GetFiles(imgroot);
                    // Shot position comes from the order in which GetFiles returns the files. Each
                    // case folder is expected to hold at most five files, one for each of the five
                    // numbered folders.
                    for (int idx = 0; idx < imagenames.Length; idx++)
                    {
                        string imgpath = imagenames[idx];
                        begin = imgpath.LastIndexOf('\\');
                        string imgname = imgpath.Substring(begin + 1, imgpath.Length - begin - 1);
                        // The case name is prefixed so that files from different cases do not
                        // collide inside a numbered folder. Copy overwrites existing files.
                        string tmppath = tmpRootPaths[idx] + "\\" + imgrootname + "_" + imgname;
                        System.IO.File.Copy(imagenames[idx], tmppath, true);
                    }

                }
            }

            Program.OutputText("done", true);

        }

        /// <summary>
        /// Regenerates the numbered folders, then tiles each one's images into a single montage
        /// saved as "class_k.png" in the class folder.
        /// </summary>
        public void GenerateImageThumbsForVideo()
        {
            CreateTmpDirectories();

            Program.OutputText("generating images montages ...", true);
            string rootpath = "D:\\Latex\\discoverArrangement\\paper\\experimental_figures\\results\\";
            string[] roots = System.IO.Directory.GetDirectories(rootpath);
            foreach (string root in roots)
            {
                string[] tmpRootPaths = new string[5];
                int begin = root.LastIndexOf('\\');
                string rootname = root.Substring(begin + 1, root.Length - begin - 1);
                for (int idx = 0; idx < 5; idx++)
                {
                    tmpRootPaths[idx] = root + "\\" + (idx + 1);
                }

                int counter = 0;
                foreach (string tmppath in tmpRootPaths)
                {
                //do generating

                    List<Image<Bgr, byte>> images = new List<Image<Bgr, byte>>();
                    string[] imagefiles = System.IO.Directory.GetFiles(tmppath);
                    
                    foreach (string imgf in imagefiles)
                    {
                        // Every file in a numbered folder is loaded as an image, so those folders
                        // must contain only images.
                        Image<Bgr, byte> img = new Image<Bgr, byte>(imgf);
                        images.Add(img);
                    }
                    // Empty folders are skipped, and counter advances only when a montage is
                    // saved, so montage numbers stay contiguous.
                    if (images.Count >= 1)
                    {
                        Image<Bgr, byte> bigThumb = MakeBigImage(images);
                        string thumbName = root + "\\" + rootname + "_" + counter + ".png";
                        bigThumb.Save(thumbName);
                        Program.OutputText("saved file to " + thumbName, true);
                        counter++;
                    }
                }

            }

            Program.OutputText("done", true);


        }

        /// <summary>
        /// Tiles the images into a 1024x768 white canvas in row-major cells, scaling each image to
        /// fit its cell while keeping its aspect ratio. It needs at least one image, which its
        /// caller ensures.
        /// </summary>
        Image<Bgr, byte> MakeBigImage(List<Image<Bgr, byte>> images)
        {
            
            double width = 1024.0f;
            double height = 768.0f;
       
            int viewcount = images.Count;
            int n = (int)Math.Round(Math.Sqrt(viewcount));
            // n is the rounded square root of the count. nrows, which actually sets the number of
            // columns across the width, grows when n*n cells are too few. For example, 5 images
            // give n=2 and 4<5, so there are 3 columns; 341x384 cells in a 3x2 grid leave one cell
            // empty. For 7 images, n=3 gives 341x256 cells in a 3x3 grid.
            int nrows = n * n >= viewcount ? n : (viewcount / n + 1);

            int blockWidth = (int)(width / nrows);
            int blockHeight = (int)(height / n);

            Image<Bgr, byte> totalimage = new Image<Bgr, byte>((int)width, (int)height);
            totalimage.SetValue(new Bgr(Color.White));
            double blockRatio = 1.0f;
            // With blockRatio at 1, both margins are 0, so images start exactly at their cell
            // corner.
            int buffH = (int)((1.0f - blockRatio) * blockWidth);
            int buffV = (int)((1.0f - blockRatio) * blockHeight);

            // The grid size is recovered from the integer cell size by rounding. For example,
            // 1024/341 is about 3.003, which rounds to 3 columns.
            int nbc = (int)Math.Round(width / blockWidth);
            int nbr = (int)Math.Round(height / blockHeight);

            for (int r = 0; r < nbr; r++)
            {
                int startH = r * blockHeight;
                
                for (int c = 0; c < nbc; c++)
                {
                    int startW = c * blockWidth;
                    int imgidx = r * nbc + c;
                    if (imgidx >= images.Count)
                    {
                        continue;
                    }
                    Image<Bgr, byte> img = images[imgidx];
                 
                    double r1 = blockWidth / (double)img.Width;
                    double r2 = (double)(blockHeight) / (double)img.Height;
                    // The smaller of the two scale factors fits the whole image inside its cell.
                    // For example, an 800x600 image in a 341x384 cell scales by 0.426 to 341x255.
                    double orgRatio = r1 > r2 ? r2 : r1;
                    orgRatio = orgRatio * blockRatio;
                    int currW = (int)(img.Width * orgRatio);
                    int currH = (int)(img.Height * orgRatio);

                    // w holds the vertical start and h the horizontal start, so the Rectangle
                    // takes h as x and w as y.
                    int w = startH + buffV;
                    int h = startW + buffH;

                    // Setting the ROI makes cvResize scale the image into just that sub-rectangle
                    // of the canvas. Resetting it afterwards lets the next cell and the caller see
                    // the full image.
                    CvInvoke.cvSetImageROI(totalimage, new Rectangle(h, w, currW, currH));
                    CvInvoke.cvResize(img, totalimage, Emgu.CV.CvEnum.INTER.CV_INTER_CUBIC);
                    CvInvoke.cvResetImageROI(totalimage);
                }
            }
            return totalimage;
        }

        /// <summary>
        /// Crops the white border by searching the left and top halves for where content begins,
        /// and the right and bottom halves for where it ends. Abs keeps the size non-negative if a
        /// search overshoots.
        /// </summary>
        Image<Bgr, byte> CropImage(Image<Bgr, byte> image)
        {
            int left = FindLeftMargin(image, 0, image.Width / 2);
            int right = FindRightMargin(image, image.Width / 2, image.Width);

            int top = FindTopMargin(image, 0, image.Height / 2);
            int bottom = FindBottomMargin(image, image.Height / 2, image.Height);
            return image.GetSubRect(new Rectangle(left, top, Math.Abs(right - left), Math.Abs(bottom - top)));
        }
        /// <summary>
        /// Bisects the columns in [s, t]. If the middle column holds any non-white pixel, content
        /// starts at or left of it and the search moves left; otherwise it moves right. The search
        /// stops when the range is empty.
        /// </summary>
        int FindLeftMargin(Image<Bgr, byte> img, int s, int t)
        {
            if (s >= t)
            {
                return s;
            }
            int height = img.Height;
            int m = (s + t) / 2;
            bool foundMargin = false;

            for (int p = 0; p < height; p++)
            {
                // Emgu's indexer is [row, column], so the column is fixed at m while the rows are
                // scanned.
                Bgr? col = img[p, m];
                if (col.Value.Blue != 255 || col.Value.Green != 255 || col.Value.Red != 255)
                {
                    foundMargin = true;
                    break;
                }
            }

            if (foundMargin)
                return FindLeftMargin(img, s, m - 1);
            else
                return FindLeftMargin(img, m + 1, t);
        }

        /// <summary>
        /// Mirror of the left search: content in the middle column means the edge lies further
        /// right, so the search continues in the upper half of the range.
        /// </summary>
        int FindRightMargin(Image<Bgr, byte> img, int s, int t)
        {
            if (s >= t)
            {
                return s;
            }
            int height = img.Height;
            int m = (s + t) / 2;
            bool foundMargin = false;

            for (int p = 0; p < height; p++)
            {
                Bgr? col = img[p, m];
                if (col.Value.Blue != 255 || col.Value.Green != 255 || col.Value.Red != 255)
                {
                    foundMargin = true;
                    break;
                }
            }

            if (foundMargin)
                return FindRightMargin(img, m + 1, t);
            else
                return FindRightMargin(img, s, m - 1);

        }
        /// <summary>
        /// Same bisection as the left margin, but over rows: row m is scanned across all columns,
        /// and content there moves the search upward.
        /// </summary>
        int FindTopMargin(Image<Bgr, byte> img, int s, int t)
        {
            if (s >= t)
            {
                return s;
            }
            int width = img.Width;
            int m = (s + t) / 2;
            bool foundMargin = false;

            for (int p = 0; p < width; p++)
            {
                Bgr? col = img[m, p];
                if (col.Value.Blue != 255 || col.Value.Green != 255 || col.Value.Red != 255)
                {
                    foundMargin = true;
                    break;
                }
            }

            if (foundMargin)
                return FindTopMargin(img, s, m - 1);
            else
                return FindTopMargin(img, m + 1, t);
        }
        /// <summary>
        /// Mirror of the top search: content in row m moves the search toward the bottom of the
        /// image.
        /// </summary>
        int FindBottomMargin(Image<Bgr, byte> img, int s, int t)
        {
            if (s >= t)
            {
                return s;
            }
            int width = img.Width;
            int m = (s + t) / 2;
            bool foundMargin = false;

            for (int p = 0; p < width; p++)
            {
                Bgr? col = img[m, p];
                if (col.Value.Blue != 255 || col.Value.Green != 255 || col.Value.Red != 255)
                {
                    foundMargin = true;
                    break;
                }
            }

            if (foundMargin)
                return FindBottomMargin(img, m + 1, t);
            else
                return FindBottomMargin(img, s, m - 1);
        }
        /// <summary>
        /// Writes the node count of the selected final arrangement (chosen by gindex), then one
        /// line per node. Each line lists every bounding-box point as x y z, followed by the node's
        /// R G B.
        /// </summary>
        private void SaveCurrentArrangementBoxes()
        {
            if (finalConsistentArrangements == null)
            {
                return;
            }
            string file = ".\\res\\" + opt.ClassName + ".txt";
            StreamWriter sw = new StreamWriter(file);
            
            PA pa = finalConsistentArrangements[gindex];
            sw.WriteLine(pa.nodes.Count);
            foreach (ComponentGraphNode node in pa.nodes)
            {
                foreach (Point3 p in node.boundingBox.points3)
                {
                    sw.Write(p.pos.x + " " + p.pos.y + " " + p.pos.z + " ");
                }
                sw.Write(node.color.R + " " + node.color.G + " " + node.color.B + "\n");
            }
            sw.Close();
            Program.OutputText("saved file to " + file, true);
        }


        /// <summary>
        /// A point is inside when it lies on the same side of each edge as the vertex opposite that
        /// edge. Points on an edge also count, because SameSide accepts zero.
        /// </summary>
        bool PointInTriangle(Vector2d p, Vector2d a, Vector2d b, Vector2d c)
        {
            if (SameSide(p, a, b, c) && SameSide(p, b, a, c)
                && SameSide(p, c, a, b))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The two cross products point the same way exactly when p1 and p2 lie on the same side of
        /// line ab. Their dot product is therefore non-negative for the same side or the line
        /// itself, and negative for opposite sides.
        /// </summary>
        bool SameSide(Vector2d p1, Vector2d p2, Vector2d a, Vector2d b)
        {
            Vector3d _a = new Vector3d(a);
            Vector3d _b = new Vector3d(b);
            Vector3d _p1 = new Vector3d(p1);
            Vector3d _p2 = new Vector3d(p2);
            Vector3d _cp1 = (_b - _a).Cross(_p1 - _a);
            Vector3d _cp2 = (_b - _a).Cross(_p2 - _a);
            if (_cp1.Dot(_cp2) >= 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 
        /// for OpenGL initalization
        /// </summary>
        void InitOpenGL()
        {
            // Depth testing and point and line smoothing are enabled here. The white clear colour
            // set first is replaced by black further down, so the colour set last is the one in
            // effect.
            Gl.glClearColor(1, 1, 1, 0);
            Gl.glDisable(Gl.GL_DITHER);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glEnable(Gl.GL_POINT_SMOOTH);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            SetDefaultMaterial();

            // The matrix is reset before the lights are set, so light positions are given in
            // untransformed eye coordinates.
            Gl.glLoadIdentity();
            SetDefaultLight();


            float[] fogColor = { 0.3f, 0.3f, 0.4f, 1 };
            // Linear fog fades between depths 5 and 25 toward a dark blue-grey colour.
            Gl.glFogi(Gl.GL_FOG_MODE, Gl.GL_LINEAR);
            Gl.glFogfv(Gl.GL_FOG_COLOR, fogColor); // Set Fog Color
            Gl.glFogf(Gl.GL_FOG_DENSITY, 0.35f); // How Dense Will The Fog Be
            Gl.glHint(Gl.GL_FOG_HINT, Gl.GL_DONT_CARE); // Fog Hint Value
            Gl.glFogf(Gl.GL_FOG_START, 5.0f); // Fog Start Depth
            Gl.glFogf(Gl.GL_FOG_END, 25.0f); // Fog End Depth

            Gl.glClearColor(0, 0, 0, 0);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // The projection maps the unit square to the viewport with a depth range of -1 to 1;
            // the 3D view sets up its own matrices later.
            Gl.glOrtho(0.0, 1.0, 0, 1.0, -1.0, 1.0);
        }      
    }
}
