/*
 * Renders the mesh view's OpenGL scene and exports results: frame-buffer captures, merged cuboid
 * meshes with per-face segment labels, a batch file and arrangement box data. Render3dScene sets
 * the camera with InitMatrix and pushes the arcball times currTransformation onto the modelview
 * stack. It then draws the loaded mesh's components, or the current graph's nodes and contacts,
 * and finally proxies, selections and points. The capture routines each set a display flag, call
 * Refresh so the control redraws with it, call ScreenCapture and clear the flag, so flag, Refresh
 * and capture must come in that order. The two segmentation exporters write paired _g and _i OBJ
 * and SEG files under .\res\ plus the class name, and GenerateBatFileforCurrentClass writes lines
 * that name those pairs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows;
using System.Windows.Forms.VisualStyles;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.InteropServices;
using MyGeometry;
using MyCholmodSolver;


namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Draws one frame. The projection and camera come from InitMatrix. The model is then
        /// rotated and moved by the arcball matrix combined with currTransformation, so every draw
        /// call below appears in the user's current view.
        /// </summary>
        private void Render3dScene()
        {
            InitMatrix();
            Matrix4d mat = ball.GetMatrix() * currTransformation;
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            // The combined matrix is transposed before the call because glMultMatrixd reads its 16
            // values column by column.
            Gl.glMultMatrixd(mat.Transpose().ToArray());
            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);


            // With a loaded mesh, its split components are drawn. Without one, the branch below
            // draws the nodes of currgraph instead.
            if (meshRecord != null && meshRecord.Mesh != null)
            {
                if (meshComponents != null)
                {
                    foreach (MeshComponent component in meshComponents)
                    {
                        // ShowSolidMesh picks opaque flat shading. Otherwise each component is
                        // drawn see-through in its own palette colour.
                        if (!ShowSolidMesh)
                            DrawTransparent(component.mesh, colorMall[component.colorIdx]);
                        else DrawFlatShaded(component.mesh, colorMall[component.colorIdx]);
                    }
                }

                // Relation-graph editing overlays: the hovered component is drawn lime, and the
                // source and target boxes yellow and rosy brown.
                if (currentMode == EnumOperationMode.AddRelationGraphEdge)
                {
                    if (selectcomponent != null)
                    {
                        DrawFlatShaded(selectcomponent.mesh, Color.Lime);
                    }
                    if (sourcecomponent != null)
                    {
                        DrawProxy3D(sourcecomponent.boundingBox, Color.Yellow);
                    }
                    if (targetcomponent != null)
                    {
                        DrawProxy3D(targetcomponent.boundingBox, Color.RosyBrown);
                    }
                    if (componentGraph != null)
                        DrawComponentGraphFlat();
                }
                // The previous fitted circle is drawn red and the current one lime, so both can be
                // compared on screen.
                if (prevFitCircle != null)
                {
                    DrawPolygon_Transparent(prevFitCircle.plg, Color.Red);
                }
                if (currFitCircle != null)
                {
                    DrawPolygon_Transparent(currFitCircle.plg, Color.Lime);
                }

                // Only the centres of tmp_circles are shown, as 2-pixel points. The size is reset
                // to 1 afterwards so later point draws start from the default.
                if (tmp_circles != null)
                {
                    Gl.glPointSize(2);
                    Gl.glBegin(Gl.GL_POINTS);
                    foreach (Circle3D c in tmp_circles)
                    {
                        Gl.glVertex3d(c.center.x, c.center.y, c.center.z);
                    }
                    Gl.glEnd();
                    Gl.glPointSize(1);
                }
            }
            else
            {
                if (currgraph != null)
                {
                    // cIndex cycles through the palette with a modulo, so any number of nodes gets
                    // a colour. For example, with 8 palette entries, node 9 reuses entry 0. Nodes
                    // touching the ground are overridden to red.
                    int cIndex = 0;
                    foreach (var cn in currgraph.nodes)
                    {
                        Color c = colorMall[cIndex++ % colorMall.Length];
                        if (cn.meshComponent.isgroundcontact)
                            c = Color.Red;
                        if (!ShowSolidMesh)
                        {
                            DrawTransparent(cn.meshComponent.mesh, c);
                        }
                        else
                        {
                            DrawFlatShaded(cn.meshComponent.mesh, c);
                        }
                    }
                    if (currgraph.contacts != null)
                    {
                        // Each contact is a small lime sphere of radius 0.015. The selected
                        // contact is drawn again over it in gold at radius 0.023, so the gold one
                        // encloses the lime one.
                        foreach (var con in currgraph.contacts)
                        {
                            DrawSphere(con.pos, 0.015, Color.Lime);
                        }

                        if (selectedContact != null)
                            DrawSphere(selectedContact.pos, 0.023, Color.Gold);
                    }
                }
            }


            // Component bounding boxes are drawn see-through in the same palette colour as their
            // component, so each box can be matched to its mesh.
            if (ShowComponentProxy)
            {
                if (meshComponents != null)
                {
                    foreach (MeshComponent mComponent in meshComponents)
                    {
                        DrawProxy_Transparent(mComponent.boundingBox, colorMall[mComponent.colorIdx]);
                    }
                }

            }
            HighlightSelection();

            if (showSelectedBoxVertex)
                DrawPoints(selectedboxVertices, Color.Black);

            if (showcomponentColor)
                DrawGroundGrid();
            if (samplepoints != null)
            {
                DrawPoints(samplepoints, Color.Red);
            }
            Gl.glPopMatrix();

            Gl.glPopMatrix();

        }

        /// <summary>
        /// Redraws the selected components in orange-red on top of their normal colour. The
        /// unbraced nested if means the drag rectangle appears only while the mouse is held down in
        /// one of the four listed modes.
        /// </summary>
        private void HighlightSelection()
        {

            foreach (MeshComponent mc in selectedMeshComponents)
            {
                DrawFlatShaded(mc.mesh, Color.OrangeRed);
            }
            if (currentMode == EnumOperationMode.ComponentGrouping ||
                currentMode == EnumOperationMode.SpecifyContacts ||
                currentMode == EnumOperationMode.FitCircle3D ||
                currentMode == EnumOperationMode.UpdateContact)
            if (isMouseDown)
                DrawSelectionRect();
        }
        /// <summary>
        /// Builds glProjector for mapping between screen and model space. In perspective mode it is
        /// constructed while the arcball times currTransformation is on the modelview stack, the
        /// same transform Render3dScene applies. The stack is then popped. In ortho mode it is
        /// built with whatever matrices are current.
        /// </summary>
        public void ObtainGLProjector()
        {
            if (!useGLOrthoProjection)
            {
                Gl.glPushMatrix();
                Matrix4d mat = ball.GetMatrix() * currTransformation;
                Gl.glMultMatrixd(mat.Transpose().ToArray());
                glProjector = new OpenGLProjector();
                Gl.glPopMatrix();
            }
            else
            {
                glProjector = new OpenGLProjector();
            }
        }
        /// <summary>
        /// Captures screenCapRect to a fixed file path.
        /// </summary>
        public void ScreenCaptureDefault()
        {
            ScreenCapture(screenCapRect, @"d:\\cap1.jpg");
        }
        /// <summary>
        /// Reads an RGB region of the frame buffer. The rectangle's origin is passed to
        /// glReadPixels as given.
        /// </summary>
        public void ScreenCapture(Rectangle rect, String file)
        {
            int width = rect.Width;
            int height = rect.Height;
            // Width and height are cut down to multiples of 4. For example, 1023 becomes 1020.
            // OpenGL's default pack alignment pads each row to 4 bytes, and with a width that is a
            // multiple of 4 a 3-byte-per-pixel row needs no padding, so the buffer of exactly
            // width*height*3 bytes is large enough.
            width -= (width % 4);
            height -= (height % 4);
            // Two Refresh calls make the control redraw before the pixels are read, so the image
            // reflects any display flags just changed by the caller.
            Refresh();
            Refresh();
            byte[] capBytes = new byte[width * height * 3];
            // GL_BGR_EXT returns the bytes in blue, green, red order rather than RGB.
            Gl.glReadPixels(rect.X, rect.Y, width, height, Gl.GL_BGR_EXT, Gl.GL_UNSIGNED_BYTE, capBytes);

            Program.OutputText("saved screen cap file to " + file, true);
        }
        /// <summary>
        /// Captures five views of currentComponentGraph into a per-class, per-model folder. The
        /// views are: original components, cluster colours, the default view, the final
        /// arrangement, and the final arrangement with the model hidden. Each flag is set before
        /// its Refresh and capture. Only showModel and showFinalArrangement are restored at the
        /// end.
        /// </summary>
        public void RecordResultSequence()
        {
            if (currGraphs2Process == null)
                return;

            string dir = @"D:\Latex\discoverArrangements\paper\experimental_figures\results\" + opt.ClassName;
            if (!System.IO.Directory.Exists(dir))
                System.IO.Directory.CreateDirectory(dir);
            dir = dir + @"\";
            ComponentGraph cgraph = currentComponentGraph;
            Refresh();
            // Dropping the last four characters strips a three-letter extension with its dot. For
            // example, "chair01.obj" becomes "chair01", which names both the folder and the image
            // files.
            string filedir = dir + (cgraph.objfilename.Substring(0, cgraph.objfilename.Length - 4));
            if (!System.IO.Directory.Exists(filedir))
                System.IO.Directory.CreateDirectory(filedir);
            string fname1 = filedir + "\\" + opt.ClassName.ToString().ToLower() + "_" + (cgraph.objfilename.Substring(0, cgraph.objfilename.Length - 4)) + "_1.png";
            showOriginalComponents = true;
            Refresh();
            ScreenCapture(screenCapRect, fname1);
            showOriginalComponents = false;
            string fname2 = filedir + "\\" + opt.ClassName.ToString().ToLower() + "_" + (cgraph.objfilename.Substring(0, cgraph.objfilename.Length - 4)) + "_2.png";
            ShowClusterColor = true;
            Refresh();
            ScreenCapture(screenCapRect, fname2);
            ShowClusterColor = false;
            string fname3 = filedir + "\\" + opt.ClassName.ToString().ToLower() + "_" + (cgraph.objfilename.Substring(0, cgraph.objfilename.Length - 4)) + "_3.png";
            Refresh();
            ScreenCapture(screenCapRect, fname3);
            string fname4 = filedir + "\\" + opt.ClassName.ToString().ToLower() + "_" + (cgraph.objfilename.Substring(0, cgraph.objfilename.Length - 4)) + "_4.png";
            showFinalArrangement = true;
            Refresh();
            ScreenCapture(screenCapRect, fname4);
            string fname5 = filedir + "\\" + opt.ClassName.ToString().ToLower() + "_" + (cgraph.objfilename.Substring(0, cgraph.objfilename.Length - 4)) + "_5.png";
            showModel = false;
            Refresh();
            ScreenCapture(screenCapRect, fname5);
            showModel = true;
            showFinalArrangement = false;

            Refresh();
            Program.OutputText("capture done", true);
        }
        /// <summary>
        /// Captures the unchanged view as 1.png, then one pa_N.png for each entry of allPAs and one
        /// spa_N.png for each entry of allSPAs, numbered from 1. Before each capture, currPA or
        /// currSPA is set to the entry being shown.
        /// </summary>
        public void GeneratePASPASequence()
        {
            if (currGraphs2Process == null)
                return;

            string dir = @"D:\Latex\discoverArrangement\paper\experimental_figures\video_figs\";
            ComponentGraph cgraph = currentComponentGraph;
            Refresh();
            string filedir = dir + (cgraph.objfilename.Substring(0, cgraph.objfilename.Length - 4));
            if (!System.IO.Directory.Exists(filedir))
                System.IO.Directory.CreateDirectory(filedir);
            filedir = filedir + "\\";
            string origimg = filedir + "1.png";
            Refresh();
            ScreenCapture(screenCapRect, origimg);

            ShowPA = true;
            // The arrangements are computed on demand. GetAllSpatialPartArrangements is called
            // whenever allSPAs is still null, before the loop reads allPAs.
            if (cgraph.allSPAs == null)
                cgraph.GetAllSpatialPartArrangements();
            Refresh();
            int index = 1;
            foreach (var item in cgraph.allPAs)
            {
                currPA = item;
                Refresh();
                string imgname = filedir + "pa_" + (index++) + ".png";
                ScreenCapture(screenCapRect, imgname);
            }
            // The selection and flag are cleared so normal rendering resumes once the PA pass
            // ends.
            currPA = null;
            ShowPA = false;


            ShowSPA = true;
            if (cgraph.allSPAs == null)
                cgraph.GetAllSpatialPartArrangements();
            Refresh();
            index = 1;
            foreach (var item in cgraph.allSPAs)
            {
                currSPA = item;
                Refresh();
                string imgname = filedir + "spa_" + (index++) + ".png";
                ScreenCapture(screenCapRect, imgname);
            }
            ShowSPA = false;
            currSPA = null;
            Refresh();
            Program.OutputText("capture done", true);
        }
        /// <summary>
        /// For each graph queued in currGraphs2Process, makes it the current graph, redraws it with
        /// original components shown, and saves one image named after its model file.
        /// </summary>
        public void GenerateSegmentationSequence()
        {
            if (currGraphs2Process == null)
                return;


            string dir = @"D:\Latex\discoverArrangement\paper\experimental_figures\segmentations\";


            foreach (ComponentGraph cgraph in currGraphs2Process)
            {
                currentComponentGraph = cgraph;

                Refresh();
                string filedir = dir + (cgraph.objfilename.Substring(0, cgraph.objfilename.Length - 4));


                string imgname = filedir + ".png";
                showOriginalComponents = true;
                Refresh();
                ScreenCapture(screenCapRect, imgname);
                showOriginalComponents = false;
            }
            Program.OutputText("capture done", true);

        }

        /// <summary>
        /// Exports the user's manual segmentation of the current graph. Segment indices are 1-based
        /// as set by SetSegmentationIndex. Leaf cuboids of every node in segment s are grouped into
        /// slot s-1. They are merged into one mesh, and each face is labelled with its group's
        /// 1-based position. The mesh goes to name_g.obj and one label per face, in face order, to
        /// name_g.seg.
        /// </summary>
        public void SaveCurrentMeshWithSegmentation()
        {
            if (currentComponentGraph == null)
            {
                Program.OutputText("cannot save segmentation info.", true);
                return;
            }
            int maxSegIndex = -1;
            foreach (ComponentGraphNode node in currentComponentGraph.nodes)
            {
                if (maxSegIndex < node.segmentIndex)
                {
                    maxSegIndex = node.segmentIndex;
                }

            }
            // No node carries a segment index of 0 or more, so there is nothing to export.
            if (maxSegIndex < 0)
            {
                Program.OutputText("not segmentation info.", true);
                return;
            }
            // The array is sized by the largest index because indices start at 1. For example,
            // nodes labelled 1, 2 and 3 give maxSegIndex 3 and three groups, and label 3 goes into
            // slot 2.
            List<ComponentGraphNode>[] arrangementGroups = new List<ComponentGraphNode>[maxSegIndex];
            for (int i = 0; i < maxSegIndex; i++)
            {
                arrangementGroups[i] = new List<ComponentGraphNode>();
            }
            foreach (ComponentGraphNode n in currentComponentGraph.nodes)
            {
                if (n.segmentIndex > -1)
                {
                    // GetLeafNodes expands a node into its leaves, so a grouped node contributes
                    // all of its cuboid pieces to its segment.
                    arrangementGroups[n.segmentIndex - 1].AddRange(n.GetLeafNodes());
                }
            }
            List<MyGeometry.Mesh> meshes = new List<MyGeometry.Mesh>();
            List<int> segidxmeshes = new List<int>();
            int idx = 1;
            foreach (List<ComponentGraphNode> group in arrangementGroups)
            {
                int cfcount = 0;
                foreach (ComponentGraphNode c in group)
                {
                    MyGeometry.Mesh cmesh = c.cuboidMeshComponent.mesh;
                    meshes.Add(cmesh);
                    // cfcount totals the faces of the group's meshes. Exactly that many copies of
                    // the group label are appended, which keeps the labels aligned with the faces
                    // of the merged mesh in the same order.
                    cfcount += cmesh.FaceCount;
                }
                for (int i = 0; i < cfcount; i++)
                {
                    segidxmeshes.Add(idx);
                }
                idx++;
            }
            List<double> vcombin = new List<double>();
            foreach (MyGeometry.Mesh cmesh in meshes)
            {
                vcombin.AddRange(cmesh.VertexPos);
            }
            List<int> fcombin = new List<int>();
            // Each mesh's face indices are shifted by the vertices already appended. For example,
            // if the first mesh has 8 vertices, the second mesh's vertex 0 becomes 8. The meshes
            // are walked in the same order as their positions were concatenated.
            int cbasevidx = 0;
            foreach (MyGeometry.Mesh cmesh in meshes)
            {
                foreach (int fidx in cmesh.FaceIndex)
                {
                    fcombin.Add(fidx + cbasevidx);
                }
                cbasevidx += cmesh.VertexCount;
            }


            string meshfile = currentComponentGraph.meshfile;
            // Takes the text between the last backslash and the last dot. For example,
            // "a\b\chair.obj" gives "chair".
            int lstslash = meshfile.LastIndexOf('\\') + 1;
            int lstdot = meshfile.LastIndexOf('.');
            string name = meshfile.Substring(lstslash, lstdot - lstslash);
            String dir = ".\\res\\" + opt.ClassName;
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            name = dir + "\\" + name;
            String gtmeshfile = name + "_g.obj";
            MyGeometry.Mesh gtmesh = new MyGeometry.Mesh(vcombin, fcombin);
            StreamWriter sw = new StreamWriter(gtmeshfile);
            gtmesh.Write(sw);
            sw.Close();
            Program.OutputText("saved to mesh file " + gtmeshfile, true);

            String gtsegfile = name + "_g.seg";
            sw = new StreamWriter(gtsegfile);
            foreach (int segidx in segidxmeshes)
                sw.WriteLine(segidx);
            sw.Close();
            Program.OutputText("saved to seg file " + gtsegfile, true);
            // The next manual segment numbering starts again at 1 after an export.
            currSegmentIndex = 1;


        }

        /// <summary>
        /// Gives every selected node the next segment number and its palette colour, then advances
        /// the counter and clears the selection. Repeated calls therefore label successive
        /// selections 1, 2, 3 and so on, from the counter's starting value.
        /// </summary>
        public void SetSegmentationIndex()
        {
            foreach (ComponentGraphNode n in selectedPANodes)
            {
                n.segmentIndex = currSegmentIndex;

                n.color = colorMall[currSegmentIndex];
            }
            currSegmentIndex++;
            selectedPANodes.Clear();
        }
        /// <summary>
        /// Same as above but with a caller-chosen index. The counter is left unchanged, so this can
        /// add nodes to an existing segment.
        /// </summary>
        public void SetSegmentationIndex(int index)
        {
            foreach (ComponentGraphNode n in selectedPANodes)
            {
                n.segmentIndex = index;

                n.color = colorMall[index];
            }

            selectedPANodes.Clear();
        }
        /// <summary>
        /// For each queued graph, exports the computed clustering in the same layout as the manual
        /// export, with _i suffixes. clusterId is 0-based, so the array has maxSegIndex + 1 slots
        /// and cluster c is written with label c+1.
        /// </summary>
        public void SaveCurrentArrangement2MeshAndSegmentation()
        {
            if (currGraphs2Process == null)
                return;

            foreach (ComponentGraph cmcgraph in currGraphs2Process)
            {
                int maxSegIndex = -1;
                // The largest cluster id is taken from original_nodes, while the groups below are
                // filled from nodes.
                foreach (ComponentGraphNode node in cmcgraph.original_nodes)
                {
                    if (maxSegIndex < node.clusterId)
                    {
                        maxSegIndex = node.clusterId;
                    }

                }
                if (maxSegIndex < 0)
                {
                    Program.OutputText("no segmentation info. for " + cmcgraph.meshfile, true);
                    // return rather than continue, so a graph without cluster ids stops the export
                    // of every graph after it in the queue.
                    return;
                }
                List<ComponentGraphNode>[] arrangementGroups = new List<ComponentGraphNode>[maxSegIndex + 1];
                for (int i = 0; i < maxSegIndex + 1; i++)
                {
                    arrangementGroups[i] = new List<ComponentGraphNode>();
                }
                foreach (ComponentGraphNode n in cmcgraph.nodes)
                {
                    if (n.clusterId > -1)
                    {
                        arrangementGroups[n.clusterId].AddRange(n.GetLeafNodes());
                    }
                }
                List<MyGeometry.Mesh> meshes = new List<MyGeometry.Mesh>();
                List<int> segidxmeshes = new List<int>();
                int idx = 1;
                foreach (List<ComponentGraphNode> group in arrangementGroups)
                {
                    int cfcount = 0;
                    foreach (ComponentGraphNode c in group)
                    {
                        MyGeometry.Mesh cmesh = c.cuboidMeshComponent.mesh;
                        meshes.Add(cmesh);
                        cfcount += cmesh.FaceCount;
                    }
                    for (int i = 0; i < cfcount; i++)
                    {
                        segidxmeshes.Add(idx);
                    }
                    idx++;
                }
                List<double> vcombin = new List<double>();
                foreach (MyGeometry.Mesh cmesh in meshes)
                {
                    vcombin.AddRange(cmesh.VertexPos);
                }
                List<int> fcombin = new List<int>();
                int cbasevidx = 0;
                foreach (MyGeometry.Mesh cmesh in meshes)
                {
                    foreach (int fidx in cmesh.FaceIndex)
                    {
                        fcombin.Add(fidx + cbasevidx);
                    }
                    cbasevidx += cmesh.VertexCount;
                }


                string meshfile = cmcgraph.meshfile;
                int lstslash = meshfile.LastIndexOf('\\') + 1;
                int lstdot = meshfile.LastIndexOf('.');
                string name = meshfile.Substring(lstslash, lstdot - lstslash);
                String dir = ".\\res\\" + opt.ClassName;
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                name = dir + "\\" + name;
                String gtmeshfile = name + "_i.obj";
                MyGeometry.Mesh gtmesh = new MyGeometry.Mesh(vcombin, fcombin);
                StreamWriter sw = new StreamWriter(gtmeshfile);
                gtmesh.Write(sw);
                sw.Close();
                Program.OutputText("saved to mesh file " + gtmeshfile, true);

                String gtsegfile = name + "_i.seg";
                sw = new StreamWriter(gtsegfile);
                foreach (int segidx in segidxmeshes)
                    sw.WriteLine(segidx);
                sw.Close();
                Program.OutputText("saved to seg file " + gtsegfile, true);

            }

        }


        /// <summary>
        /// Writes one arrangement_eval line for each graph of the current class. Each line names
        /// the _g mesh and labels written by SaveCurrentMeshWithSegmentation, the _i pair written
        /// by SaveCurrentArrangement2MeshAndSegmentation, and a file named after the class with a
        /// .txt extension.
        /// </summary>
        public void GenerateBatFileforCurrentClass()
        {

            List<ComponentGraph> selgraphs = new List<ComponentGraph>();
            // Graphs are matched by comparing their classname with the lower-case name of the
            // ClassName enum value.
            string currclsname = ((ClassName)(opt.ClassName)).ToString().ToLower();
            foreach (ComponentGraph graph in spatialgraphs)
            {
                if (graph.classname == currclsname)
                {
                    selgraphs.Add(graph);
                }
            }
            List<ComponentGraph> selgraphs2 = new List<ComponentGraph>();
            // For BIKE, only the graphs at positions 0, 6, 8 and 10 of the filtered list are kept,
            // so that class needs at least 11 matching graphs.
            if (opt.ClassName == ClassName.BIKE)
            {
                selgraphs2.Add(selgraphs[0]);
                selgraphs2.Add(selgraphs[6]);
                selgraphs2.Add(selgraphs[8]); selgraphs2.Add(selgraphs[10]);
                selgraphs = selgraphs2;

            }
            string filename = @".\res\" + opt.ClassName + @"\" + ((ClassName)(opt.ClassName)).ToString().ToLower() + ".bat";
            StreamWriter sw = new StreamWriter(filename);
            foreach (ComponentGraph graph in selgraphs)
            {
                string fn = graph.objfilename;
                // The extension is removed at the last dot, so names that contain other dots keep
                // them.
                fn = fn.Substring(0, fn.LastIndexOf('.'));
                sw.WriteLine("arrangement_eval " + fn + "_g.obj " + fn + "_g.seg " + fn + "_i.obj " + fn + "_i.seg " + opt.ClassName + ".txt");

            }
            sw.Close();
            Program.OutputText("saved to file " + filename, true);
        }

        /// <summary>
        /// Prefixes every file under each class folder's sub-folders with the class and sub-folder
        /// names. For example, results\chair\03\1.png becomes results\chair\03\chair_03_1.png. Each
        /// run adds the prefix again.
        /// </summary>
        public void RenameImages()
        {
            string dir = @"D:\Latex\discoverArrangement\paper\figures\results\";
            string[] dirs = System.IO.Directory.GetDirectories(dir);
            foreach (string d in dirs)
            {
                int td = d.LastIndexOf('\\');
                string cls = d.Substring(td + 1, d.Length - td - 1);
                string[] subds = System.IO.Directory.GetDirectories(d);
                foreach (string subd in subds)
                {
                    int ts = subd.LastIndexOf('\\');
                    string num = subd.Substring(ts + 1, subd.Length - ts - 1);
                    string[] files = System.IO.Directory.GetFiles(subd);
                    for (int i = 0; i < files.Length; i++)
                    {
                        string file = files[i];
                        int tf = file.LastIndexOf('\\');
                        string imgname = file.Substring(tf + 1, file.Length - tf - 1);
                        string nfile = subd + "\\" + cls + "_" + num + "_" + imgname;
                        File.Move(file, nfile);
                    }

                }
            }
        }

        /// <summary>
        /// For each class folder, recreates empty sub-folders named 1 to 5, deleting any existing
        /// ones together with their contents first. It then copies the files of the other
        /// sub-folders into them, so the i-th file of each sub-folder goes to folder i+1 with the
        /// sub-folder name as a prefix.
        /// </summary>
        public void CreateTmpDirectories()
        {

            Program.OutputText("creating temp directories ...", true);
            string dir = @"D:\Latex\discoverArrangement\paper\experimental_figures\results\";
            string[] dirs = System.IO.Directory.GetDirectories(dir);
            foreach (string d in dirs)
            {
                string[] tmpDirs = new string[5];
                string[] subds = System.IO.Directory.GetDirectories(d);
                int td = d.LastIndexOf('\\');
                string cls = d.Substring(td + 1, d.Length - td - 1);
                List<string> lstds = new List<string>();
                lstds.AddRange(subds);

                for (int i = 0; i < 5; i++)
                {
                    tmpDirs[i] = d + "\\" + (i + 1);
                    if (System.IO.Directory.Exists(tmpDirs[i]))
                    {
                        Directory.Delete(tmpDirs[i], true);
                        // A removed folder is also dropped from the list so it is not read as a
                        // source below. Folders that did not exist yet were never in the list.
                        lstds.Remove(tmpDirs[i]);
                    }
                    System.IO.Directory.CreateDirectory(tmpDirs[i]);
                }
                subds = lstds.ToArray();
                foreach (string subd in subds)
                {
                    int ts = subd.LastIndexOf('\\');
                    string num = subd.Substring(ts + 1, subd.Length - ts - 1);
                    // The i-th file is chosen by the order GetFiles returns.
                    // RecordResultSequence's _1 to _5 images therefore land in folders 1 to 5 only
                    // when they come back in that order.
                    string[] files = System.IO.Directory.GetFiles(subd);
                    for (int i = 0; i < files.Length; i++)
                    {
                        string file = files[i];
                        int tf = file.LastIndexOf('\\');
                        string imgname = file.Substring(tf + 1, file.Length - tf - 1);
                        string nfile = tmpDirs[i] + "\\" + num + "_" + imgname;
                        // Overwrite is on, so a repeated run replaces earlier copies with the same
                        // name.
                        File.Copy(files[i], nfile, true);
                    }

                }
            }


            Program.OutputText("done", true);

        }


        /// <summary>
        /// Writes the arrangement chosen by gindex to .\res\ plus the class name with a .txt
        /// extension. The first line holds the node count. Each following line lists the node's box
        /// corner coordinates as space-separated x y z values, followed by the node colour's R G B
        /// bytes.
        /// </summary>
        private void SaveCurrentArrangementBoxes()
        {
            if (finalConsistentArrangements == null)
                return;
            string filename = @".\res\" + opt.ClassName + ".txt";
            StreamWriter sw = new StreamWriter(filename);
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
            Program.OutputText("saved file to " + filename, true);
        }

        /// <summary>
        /// A point is inside the triangle when it lies on the same side of each edge as the
        /// opposite vertex. Points exactly on an edge count as inside because SameSide accepts
        /// zero.
        /// </summary>
        bool PointInTriangle(MyGeometry.Vector2d p, MyGeometry.Vector2d a, MyGeometry.Vector2d b, MyGeometry.Vector2d c)
        {
            if (SameSide(p, a, b, c) && SameSide(p, b, a, c) && SameSide(p, c, a, b))
                return true;
            else return false;

        }
        /// <summary>
        /// Cross products of the edge b-a with p1-a and p2-a point the same way when both points
        /// are on one side of the line. A non-negative dot product accepts that case and the case
        /// where either point lies on the line.
        /// </summary>
        bool SameSide(MyGeometry.Vector2d p1, MyGeometry.Vector2d p2, MyGeometry.Vector2d a, MyGeometry.Vector2d b)
        {
            MyGeometry.Vector3d a0 = new MyGeometry.Vector3d(a);
            MyGeometry.Vector3d b0 = new MyGeometry.Vector3d(b);
            MyGeometry.Vector3d p10 = new MyGeometry.Vector3d(p1);
            MyGeometry.Vector3d p20 = new MyGeometry.Vector3d(p2);
            MyGeometry.Vector3d nm = b0 - a0;
            MyGeometry.Vector3d cp1 = nm.Cross(p10 - a0);
            MyGeometry.Vector3d cp2 = nm.Cross(p20 - a0);
            if (cp1.Dot(cp2) >= 0) return true;
            else return false;
        }
        private void InitOpenGL()
        {
            // The clear colour is set to white here and to black further down, so black is the one
            // in effect after this method.
            Gl.glClearColor(1, 1, 1, 0);
            Gl.glDisable(Gl.GL_DITHER);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glEnable(Gl.GL_POINT_SMOOTH);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            SetDefaultMaterial();
            // Identity is loaded before SetDefaultLight, so the light positions are taken as given
            // rather than moved by a leftover modelview transform.
            Gl.glLoadIdentity();
            SetDefaultLight();
            // Sets up linear fog that fades between eye distances 5 and 25.
            Gl.glFogi(Gl.GL_FOG_MODE, Gl.GL_LINEAR);
            float[] fogColor = new float[]{0.3f, 0.3f, 0.4f, 1.0f};
            Gl.glFogfv(Gl.GL_FOG_COLOR, fogColor);
            Gl.glFogf(Gl.GL_FOG_DENSITY, 0.35f);
            Gl.glHint(Gl.GL_FOG_HINT, Gl.GL_DONT_CARE);
            Gl.glFogf(Gl.GL_FOG_START, 5.0f);
            Gl.glFogf(Gl.GL_FOG_END, 25.0f);
            Gl.glClearColor(0.0f, 0.0f, 0.0f, 0.0f);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // Leaves a unit-square orthographic projection. InitMatrix and InitMatrix_Ortho
            // replace it before 3-D drawing.
            Gl.glOrtho(0.0f, 1.0f, 0.0f, 1.0f, -1.0f, 1.0f);
        }
        /// <summary>
        /// Three lights, each with a w component of 0, which makes them directional: two from the
        /// upper front sides with slightly cool and slightly warm tints, and one white light along
        /// +z. Each light uses the same values for diffuse and specular.
        /// </summary>
        private void SetDefaultLight()
        {
            float[] light_pos = new float[] { 0.1f, 0.1f, -0.02f, 0.0f };
            float[] light_pos2 = new float[] { -0.1f, 0.1f, -0.02f, 0.0f };
            float[] light_pos3 = new float[] { 0f, 0f, 0.1f, 0f };
            float[] diffuse = new float[] { 0.7f, 0.7f, 0.8f, 1.0f };
            float[] diffuse2 = new float[] { 0.8f, 0.7f, 0.7f, 1.0f };
            float[] diffuse3 = new float[] { 1f, 1f, 1f, 1.0f };
            Gl.glEnable(Gl.GL_LIGHT0);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, light_pos);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, diffuse);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, diffuse);

            Gl.glEnable(Gl.GL_LIGHT1);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_POSITION, light_pos2);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_DIFFUSE, diffuse2);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_SPECULAR, diffuse2);

            Gl.glEnable(Gl.GL_LIGHT2);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_POSITION, light_pos3);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_DIFFUSE, diffuse3);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_SPECULAR, diffuse3);


        }

        /// <summary>
        /// Both faces share one material: dark grey ambient, yellowish diffuse, and a tight white
        /// highlight from shininess 120, which is within OpenGL's allowed range of 0 to 128.
        /// </summary>
        private void SetDefaultMaterial()
        {
            float[] matrial_ambient = { 0.1f, 0.1f, 0.1f, 1f };
            float[] matrial_diffuse = { 0.7f, 0.7f, 0.5f, 1.0f };
            float[] matrial_specular = { 1.0f, 1.0f, 1.0f, 1.0f };
            float[] matrial_shininess = { 120.0f };
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT, matrial_ambient);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, matrial_diffuse);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SPECULAR, matrial_specular);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SHININESS, matrial_shininess);
        }



        /// <summary>
        /// Orthographic projection that keeps the aspect ratio. The shorter side spans one unit.
        /// For example, at 800x600, n = (800/600)/2 ≈ 0.667, so x runs from -0.667 to 0.667 and y
        /// from -0.5 to 0.5. Depth runs from -100 to 100.
        /// </summary>
        private void InitMatrix_Ortho()
        {
            System.Drawing.Size size = Size;
            double width = size.Width;
            double height = size.Height;

            Gl.glViewport(0, 0, size.Width, size.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            if (width > height)
            {
                double n = (width / height) / 2.0;
                Gl.glOrtho(-n, n, -0.5, 0.5, -100, 100);
            }
            else
            {
                double n = (height / width) / 2.0;
                Gl.glOrtho(-0.5, 0.5, -n, n, -100, 100);
            }

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
        }
        /// <summary>
        /// Perspective camera with a 60° vertical field of view, the control's aspect ratio and a
        /// depth range from 0.01 to 100. The eye sits at (0.3, 0.5, 2) looking at (0.3, 0, 0) with
        /// +y up. Render3dScene applies the model transform on top of this.
        /// </summary>
        private void InitMatrix()
        {
            double width = base.Size.Width;
            double height = base.Size.Height;
            Gl.glViewport(0, 0, base.Size.Width, base.Size.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Glu.gluPerspective(60, width / height, 0.01, 100);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Glu.gluLookAt(0.3, 0.5, 2, 0.3, 0, 0, 0, 1, 0);

        }
        /// <summary>
        /// Draws 5-pixel points in one colour, then restores the point size to 1.
        /// </summary>
        private void DrawPoints(List<Vector3d> points, Color c)
        {
            Gl.glPointSize(5);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (Vector3d pt in points)
            {
                Gl.glVertex3d(pt.x, pt.y, pt.z);
            }
            Gl.glEnd();
            Gl.glPointSize(1);
        }
        /// <summary>
        /// vpos is a flat array of x, y, z triples. Its length should be a multiple of 3, or the
        /// last read goes past the end.
        /// </summary>
        private void DrawPoints(double[] vpos, Color c)
        {
            Gl.glPointSize(5);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glBegin(Gl.GL_POINTS);
            for (int i = 0; i < vpos.Length; i = i + 3)
            {
                Gl.glVertex3d(vpos[i], vpos[i + 1], vpos[i + 2]);
            }
            Gl.glEnd();
            Gl.glPointSize(1);
        }
        /// <summary>
        /// Draws points each with its own colour. color holds r, g, b doubles in parallel with
        /// vpos's triples, and OpenGL reads floating colour components on a 0 to 1 scale.
        /// </summary>
        private unsafe void DrawPoints(double[] vpos, double[] color)
        {
            base.MakeCurrent();

            Gl.glPointSize(pointSize + 5);
            Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);

            // fixed pins both arrays so their addresses stay valid while glDrawArrays reads them
            // during the call. The client states are disabled afterwards so later draws do not use
            // these pointers.
            fixed (double* pv = vpos)
            {
                fixed (double* pcolor = color)
                {
                    Gl.glColorPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)pcolor);
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)pv);
                    Gl.glDrawArrays(Gl.GL_POINTS, 0, vpos.Length / 3);
                }

            }
            Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);

        }

        /// <summary>
        /// Draws every vertex of the loaded mesh as a point in pointColor and pointSize, reading
        /// VertexPos directly as packed x, y, z doubles.
        /// </summary>
        private unsafe void DrawPoints()
        {
            MyGeometry.Mesh mesh = meshRecord.Mesh;
            base.MakeCurrent();

            Gl.glPointSize(pointSize);
            Color c = pointColor;

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);

            fixed (double* pv = mesh.VertexPos)
            {
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)pv);
                Gl.glDrawArrays(Gl.GL_POINTS, 0, mesh.VertexCount);
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
        }

    }
}
