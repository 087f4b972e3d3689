/*
 * Exports and imports model-graph data for the mesh view. It writes the combined mesh as OBJ text
 * with one group per graph node, saves and reloads paired subgraph files, and draws whole graphs
 * or subgraph pairs as PostScript pages. The subgraph text format written by SaveSubgraph is the
 * format LoadSubgraphs parses back into the equSubgraphs and equCutpairs lists of sourceGraph and
 * targetGraph, where entry i of one list is matched with entry i of the other. When one model is
 * matched with itself, both lists are the same object and the pairs sit at consecutive indices 2k
 * and 2k+1. The PostScript writers scale bounding-box coordinates by 100 and shift them by a
 * translation computed from the graph extents, so every drawn point lands inside a small margin on
 * a page sized to fit.
 */
namespace ShapeGraph
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using MyGeometry;

    using Tao.OpenGl;
    using Tao.Platform.Windows;

    public partial class MeshView : SimpleOpenGlControl
    {
        #region Export

        /// <summary>
        /// Output a whole obj file of the modelgraph to be consistent with the
        /// node coloring scheme in PDF
        /// </summary>
        /// <param name="sw"></param>
        public void WriteMeshFile(StreamWriter sw)
        {
            // meshComponentIndex numbers the "g" groups. vertexIndex is the running count of
            // vertices already written, and it turns each component's local face indices into the
            // file-wide vertex numbering that OBJ uses.
            int meshComponentIndex = 0, vertexIndex = 0;
            Mesh mesh;
            int vidx = 0, fidx = 0;

            // The order of graphNodes fixes both the group numbers and the vertex offsets, so the
            // file's groups follow that list.
            foreach (ModelGraphNode node in this.modelGraph.graphNodes)
            {
                mesh = node.meshComponent.mesh;

                // comment indicates mesh component
                sw.WriteLine("g " + meshComponentIndex);

                // loop through all vertices in the partition
                for (vidx = 0, fidx = 0; vidx < mesh.VertexCount; vidx++, fidx += 3)
                {
                    // VertexPos is a flat array of three coordinates per vertex, so fidx advances
                    // by 3 while vidx counts vertices.
                    sw.Write("v ");
                    sw.Write(mesh.VertexPos[fidx] + " ");
                    sw.Write(mesh.VertexPos[fidx + 1] + " ");
                    sw.Write(mesh.VertexPos[fidx + 2]);
                    sw.WriteLine();
                }

                // Add materials here
                sw.WriteLine("usemtl colorGroup" + node.nodeType);

                // loop through all triangles in the partition
                for (vidx = 0, fidx = 0; vidx < mesh.FaceCount; vidx++, fidx += 3)
                {
                    // FaceIndex is flat with three indices per triangle and is local to this mesh.
                    // Adding vertexIndex plus one makes it global and 1-based. For example, if the
                    // first component has 100 vertices, local index 0 in the second component is
                    // written as 101.
                    sw.Write("f ");
                    sw.Write((mesh.FaceIndex[fidx] + vertexIndex + 1) + " ");
                    sw.Write((mesh.FaceIndex[fidx + 1] + vertexIndex + 1) + " ");
                    sw.Write((mesh.FaceIndex[fidx + 2] + vertexIndex + 1));
                    sw.WriteLine();
                }

                // The counters advance only after this component's faces are written, because
                // those faces must use the offset from before this mesh's vertices were added.
                meshComponentIndex += 1;
                vertexIndex += mesh.VertexCount;
            }
        }

        /// <summary>
        /// The output folder is plain string concatenation: pathname, then the source objfilename,
        /// an underscore, the target objfilename and a backslash. For example, "out\" with models s
        /// and t gives "out\s_t\". pathname therefore needs its own trailing separator.
        /// </summary>
        public void ExportSubgraphs(string pathname)
        {
            string folderName = pathname;

            if (this.sourceGraph != null)
                folderName += sourceGraph.objfilename + "_";
            if (this.targetGraph != null)
                folderName += targetGraph.objfilename + "\\";

            if (!Directory.Exists(folderName))
                Directory.CreateDirectory(folderName);

            // Source subgraph i is paired with target subgraph i, so the target list is indexed up
            // to the source list's count.
            for (int i = 0; i < this.sourceGraph.equSubgraphs.Count; i++)
            {
                string filename = folderName + "subgraph_" + i;
                filename += ".subgraph";

                Subgraph a_sg = this.sourceGraph.equSubgraphs[i];
                Subgraph b_sg = this.targetGraph.equSubgraphs[i];

                // save ab subgraphs
                SaveSubgraph(filename, a_sg, b_sg);

                // write a, b geometry files.
                Subgraph a, b;
                // The results a and b are compared with the originals' node and edge counts. The
                // update files below pair nodeSets entries by position, so a null result or a size
                // mismatch stops the whole remaining export after a message, and no misaligned
                // lines are written.
                VaryGeometryForSubgraph(this.sourceGraph, this.targetGraph, a_sg, b_sg, out a, out b);

                if (a == null || b == null ||
                    a.nodeSets.Count != a_sg.nodeSets.Count || b.nodeSets.Count != b_sg.nodeSets.Count ||
                    a.edgeNodes.Count != a_sg.edgeNodes.Count || b.edgeNodes.Count != b_sg.edgeNodes.Count)
                {
                    Program.OutputText("Wrong geometry?", true);
                    break;
                }

                /// asymmetrically export geometric differences
                for (int j = 0; j < 2; j++)
                {
                    // Pass j = 0 pairs the source subgraph with a and names the file after the
                    // target model. Pass j = 1 pairs the target subgraph with b and names the file
                    // after the source model. Each line holds the name of node k in the original
                    // subgraph and then the name of node k in the varied one.
                    Subgraph A = a_sg, B = a;

                    filename = folderName + "subgraph_" + i;
                    if (j == 1)
                    {
                        A = b_sg;
                        B = b;
                        filename += "_" + sourceGraph.objfilename;
                    }
                    else
                        filename += "_" + targetGraph.objfilename;

                    filename += "_updateGeometry.txt";
                    // A new StreamWriter replaces any existing file of the same name.
                    StreamWriter sw = new StreamWriter(filename);

                    for (int k = 0; k < A.nodeSets.Count; k++)
                    {
                        sw.WriteLine(A.nodeSets[k].name + " " + B.nodeSets[k].name);
                    }
                    sw.Close();
                }
            }
            // This message is also printed when the loop above ended early on a geometry mismatch.
            Program.OutputText("saved file to " + folderName, true);

            // Each source subgraph's cut pairs are echoed to the output, one name per call:
            // edgeNodes[j] and then connNodes[j]. connNodes is indexed with the edgeNodes count.
            for (int i = 0; i < this.sourceGraph.equSubgraphs.Count; i++)
            {
                for (int j = 0; j < this.sourceGraph.equSubgraphs[i].edgeNodes.Count; j++)
                {
                    Program.OutputText(this.sourceGraph.equSubgraphs[i].edgeNodes[j].name, true);
                    Program.OutputText(this.sourceGraph.equSubgraphs[i].connNodes[j].name, true);
                }
            }
        }

        /// <summary>
        /// The folder is created before objfilename is appended, so the model name becomes a prefix
        /// of each file name rather than a subfolder. For example, "out\" with model m gives
        /// "out\m_subgraph_0.subgraph".
        /// </summary>
        public void ExportSelfSubgraphs(string pathname)
        {
            string filename, folderName = pathname;

            if (!Directory.Exists(folderName))
                Directory.CreateDirectory(folderName);

            if (this.modelGraph != null)
                folderName += this.modelGraph.objfilename + "_";

            // A selectedSGIndex of -1 means no pair is selected, and every pair is exported.
            // Otherwise only the selected pair is saved, read from entries 2 × index and 2 × index
            // + 1.
            if (this.selectedSGIndex != -1)
            {
                filename = folderName + "subgraph_" + this.selectedSGIndex;
                filename += ".subgraph";

                Subgraph a_sg = this.modelGraph.equSubgraphs[selectedSGIndex * 2];
                Subgraph b_sg = this.modelGraph.equSubgraphs[selectedSGIndex * 2 + 1];

                // save ab subgraphs
                SaveSubgraph(filename, a_sg, b_sg);
            }
            else
            {
                // Integer division counts whole pairs, so a trailing odd entry is not exported.
                for (int i = 0; i < this.modelGraph.equSubgraphs.Count / 2; i++)
                {
                    filename = folderName + "subgraph_" + i;
                    filename += ".subgraph";

                    Subgraph a_sg = this.modelGraph.equSubgraphs[i * 2];
                    Subgraph b_sg = this.modelGraph.equSubgraphs[i * 2 + 1];

                    // save ab subgraphs
                    SaveSubgraph(filename, a_sg, b_sg);
                }
            }
            Program.OutputText("saved file to " + folderName, true);

            // Resetting the selection makes the next call export all pairs unless a new pair is
            // chosen first.
            selectedSGIndex = -1; // initialized for consequent operations;
        }

        /// <summary>
        /// Export
        /// </summary>
        /// <param name="pathName"></param>
        public void ExportSelfmatchingSubgraphs(string pathName)
        {
            // Uses the same 2k and 2k+1 pairing but creates no folder and adds no model prefix.
            // For example, i = 4 writes subgraph_2.subgraph from entries 4 and 5.
            for (int i = 0; i < this.modelGraph.equSubgraphs.Count; i += 2)
            {
                int i_2 = i / 2;
                string filename = pathName + "subgraph_" + i_2;
                filename += ".subgraph";

                Subgraph a_sg = this.modelGraph.equSubgraphs[i];
                Subgraph b_sg = this.modelGraph.equSubgraphs[i+1];

                // save ab subgraphs
                SaveSubgraph(filename, a_sg, b_sg);
            }
        }

        /// <summary>
        /// Writes two sections, one per subgraph. Each section has a "#" line with modelGraph's
        /// objfilename, a "#Nodes in Subgraph N" header, one node name per line, a "#Edges in
        /// Subgraph N" header, and then lines of the form "edgeNode connNode" separated by one
        /// space. The header uses modelGraph's name for both sections whichever graphs the
        /// subgraphs came from. LoadSubgraphs depends on these "#" lines to find where the sections
        /// end.
        /// </summary>
        public void SaveSubgraph(string filename, Subgraph a_sg, Subgraph b_sg)
        {
            StreamWriter sw = new StreamWriter(filename);
            List<ModelGraphNode> nodeSets;
            int num;

            #region save a.
            nodeSets = a_sg.nodeSets;
            sw.WriteLine("#" + this.modelGraph.objfilename);
            sw.WriteLine("#Nodes in Subgraph 1");
            // add node name to a
            foreach (ModelGraphNode node in nodeSets)
            {
                ModelGraphNode mn = node;
                sw.WriteLine(mn.name);
            }
            // Save edges
            sw.WriteLine("#Edges in Subgraph 1");
            // A length mismatch between edgeNodes and connNodes is only reported. Writing then
            // continues using the edgeNodes count.
            num = a_sg.edgeNodes.Count;
            if (a_sg.edgeNodes.Count != a_sg.connNodes.Count)
            {
                Program.OutputText("Not Matched Node Correspondence!", true);
            }

            for (int j = 0; j < num; j++)
            {
                sw.Write(a_sg.edgeNodes[j].name);
                sw.Write(" ");
                sw.WriteLine(a_sg.connNodes[j].name);
            }
            #endregion

            #region save b
            nodeSets = b_sg.nodeSets;
            sw.WriteLine("#" + this.modelGraph.objfilename);
            sw.WriteLine("#Nodes in Subgraph 2");
            // add node name to b
            foreach (ModelGraphNode node in nodeSets)
            {
                ModelGraphNode mn = node;
                sw.WriteLine(mn.name);
            }
            // Save edges
            sw.WriteLine("#Edges in Subgraph 2");
            num = b_sg.edgeNodes.Count;
            if (b_sg.edgeNodes.Count != b_sg.connNodes.Count)
            {
                Program.OutputText("Not Matched Node Correspondence!", true);
            }

            for (int j = 0; j < num; j++)
            {
                sw.Write(b_sg.edgeNodes[j].name);
                sw.Write(" ");
                sw.WriteLine(b_sg.connNodes[j].name);
            }
            #endregion

            sw.Close();
        }
        #endregion


        #region Subgraph Loading
        /// <summary>
        /// When tag is 1, the lists of sourceGraph and targetGraph are reset for two separate
        /// models. Any other tag makes modelGraph both source and target, so each file appends its
        /// first subgraph and then its second to the same lists, which rebuilds the interleaved 2k,
        /// 2k+1 layout the self-export methods read.
        /// </summary>
        public void LoadSubgraphs(string[] sgNames, int tag)
        {
            if (tag == 1)
            {
                this.sourceGraph.equSubgraphs = new List<Subgraph>();
                this.targetGraph.equSubgraphs = new List<Subgraph>();
                this.sourceGraph.equCutpairs = new List<List<ModelGraphEdge>>();
                this.targetGraph.equCutpairs = new List<List<ModelGraphEdge>>();
            }
            else
            {
                this.modelGraph.equSubgraphs = new List<Subgraph>();
                this.modelGraph.equCutpairs = new List<List<ModelGraphEdge>>();
                this.sourceGraph = this.modelGraph;
                this.targetGraph = this.modelGraph;
            }

            int num = sgNames.Length;
            char[] splits = new char[] { ' ' };
            for (int i = 0; i < num; i++)
            {
                // Each file yields one subgraph for the source list and one for the target list,
                // appended in the order of sgNames.
                StreamReader sr = new StreamReader(sgNames[i]);
                // ===========1=================
                Subgraph sg = new Subgraph();
                sg.nodeSets = new List<ModelGraphNode>();
                sg.outgoingEdges = new List<ModelGraphEdge>();
                sg.edgeNodes = new List<ModelGraphNode>();
                sg.connNodes = new List<ModelGraphNode>();

                //1. nodesets
                string str = sr.ReadLine();
                // Leading "#" header lines are skipped. str[0] assumes these lines are non-empty.
                while (str[0] == '#')
                    str = sr.ReadLine();

                // With tag 1, a name that does not start with the graph's objfilename has
                // "objfilename_" prepended before lookup. For example, with model s the line
                // "leg1" becomes "s_leg1", while "s_leg1" is left unchanged. The length test keeps
                // Substring in range for names shorter than the prefix.
                int offset = this.sourceGraph.objfilename.Length;
                while (true)
                {
                    if (tag == 1 && (str.Length < offset || str.Substring(0, offset) != this.sourceGraph.objfilename))
                        str = this.sourceGraph.objfilename + "_" + str;

                    // The lookup is a linear scan by exact name. An unmatched name adds null, so
                    // nodeSets keeps one entry per line in the file.
                    ModelGraphNode node = null;
                    foreach (var modelGraphNode in this.sourceGraph.graphNodes)
                    {
                        ModelGraphNode n = modelGraphNode;
                        if (n.name == str)
                        {
                            node = n;
                            break;
                        }
                    }
                    sg.nodeSets.Add(node);

                    // The node list ends at end of file, at an empty line, or at the next "#"
                    // line. That "#Edges" header is consumed here, so the edge loop starts on the
                    // first edge line.
                    str = sr.ReadLine();
                    if (str == null || str == "" || str[0] == '#')
                        break;
                }

                // 2. Find all cutpairs for a and b
                while (true)
                {
                    str = sr.ReadLine();
                    if (str == null || str == "" || str[0] == '#')
                        break;
                    // Each line is split on single spaces, and only the first two tokens are used
                    // as the two node names.
                    string[] str2 = str.Split(splits);

                    ModelGraphNode n1 = null, n2 = null;
                    if (tag == 1)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            if (str2[j].Length < offset || str2[j].Substring(0, offset) != this.sourceGraph.objfilename)
                                str2[j] = this.sourceGraph.objfilename + "_" + str2[j];
                        }
                    }

                    // The scan runs to the end without breaking. Because of the else-if, a line
                    // naming the same node twice sets only n1.
                    foreach (var modelGraphNode in this.sourceGraph.graphNodes)
                    {
                        ModelGraphNode n = modelGraphNode;
                        if (n.name == str2[0])
                            n1 = n;
                        else if (n.name == str2[1])
                            n2 = n;
                    }

                    if (n1 == null || n2 == null)
                    {
                        Program.OutputText("No such nodes found!", true);
                    }

                    // Entries are appended even when null, which keeps edgeNodes and connNodes
                    // aligned index by index.
                    sg.edgeNodes.Add(n1);
                    sg.connNodes.Add(n2);

                    // The graph edge is matched in either node order. A pair with no such edge is
                    // left out of outgoingEdges, so outgoingEdges can be shorter than edgeNodes.
                    ModelGraphEdge edge = null;
                    // Add edge
                    foreach (var graphEdge in this.sourceGraph.graphEdges)
                    {
                        ModelGraphEdge e = graphEdge;
                        if ((e.conntectingNodes[0].name == str2[0] && e.conntectingNodes[1].name == str2[1])
                            || (e.conntectingNodes[1].name == str2[0] && e.conntectingNodes[0].name == str2[1])
                            )
                        {
                            edge = e;
                            break;
                        }
                    }
                    if (edge != null)
                        sg.outgoingEdges.Add(edge);
                }

                // Ingoing edges are derived from the loaded node set. equCutpairs receives the
                // same list object as the subgraph's outgoingEdges, so the two stay shared.
                sg.ingoingEdges = this.sourceGraph.GetIngoingEdges(sg.nodeSets);
                this.sourceGraph.equCutpairs.Add(sg.outgoingEdges);
                this.sourceGraph.equSubgraphs.Add(sg);

                //===========2=================
                //1. nodesets
                while (str[0] == '#')
                    str = sr.ReadLine();
                // The edge loop above stopped on the second section's "#" line, and the loop just
                // above skipped headers until str held the second section's first node name. That
                // name is processed before any further read.
                Subgraph sg2 = new Subgraph();
                sg2.nodeSets = new List<ModelGraphNode>();
                sg2.outgoingEdges = new List<ModelGraphEdge>();
                sg2.edgeNodes = new List<ModelGraphNode>();
                sg2.connNodes = new List<ModelGraphNode>();

                // The second section is resolved against targetGraph, with its own name prefix
                // length.
                offset = this.targetGraph.objfilename.Length;
                while (true)
                {
                    ModelGraphNode node = null;
                    if (tag == 1 && (str.Length < offset || str.Substring(0, offset) != this.targetGraph.objfilename))
                        str = this.targetGraph.objfilename + "_" + str;

                    foreach (var modelGraphNode in this.targetGraph.graphNodes)
                    {
                        ModelGraphNode n = modelGraphNode;
                        if (n.name == str)
                        {
                            node = n;
                            break;
                        }
                    }
                    sg2.nodeSets.Add(node);

                    str = sr.ReadLine();
                    if (str == null || str == "" || str[0] == '#')
                        break;
                }

                // 2. Find all cutpairs for a and b
                while (true)
                {
                    str = sr.ReadLine();
                    if (str == null || str == "" || str[0] == '#')
                        break;
                    string[] str2 = str.Split(splits);

                    ModelGraphNode n1 = null, n2 = null;

                    if (tag == 1)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            if (str2[j].Length < offset || str2[j].Substring(0, offset) != this.targetGraph.objfilename)
                                str2[j] = this.targetGraph.objfilename + "_" + str2[j];
                        }
                    }

                    foreach (var modelGraphNode in this.targetGraph.graphNodes)
                    {
                        ModelGraphNode n = modelGraphNode;
                        if (n.name == str2[0])
                            n1 = n;
                        else if (n.name == str2[1])
                            n2 = n;
                    }

                    if (n1 == null || n2 == null)
                    {
                        Program.OutputText("No such nodes found!", true);
                    }

                    sg2.edgeNodes.Add(n1);
                    sg2.connNodes.Add(n2);

                    ModelGraphEdge edge = null;
                    // Add edge
                    foreach (var graphEdge in this.targetGraph.graphEdges)
                    {
                        ModelGraphEdge e = graphEdge;
                        if ((e.conntectingNodes[0].name == str2[0] && e.conntectingNodes[1].name == str2[1])
                            || (e.conntectingNodes[1].name == str2[0] && e.conntectingNodes[0].name == str2[1])
                            )
                        {
                            edge = e;
                            break;
                        }
                    }
                    if (edge != null)
                        sg2.outgoingEdges.Add(edge);
                }

                // These steps mirror the first subgraph's finish, but the results go into
                // targetGraph's lists. When tag is not 1, targetGraph is the same object as
                // sourceGraph.
                sg2.ingoingEdges = this.targetGraph.GetIngoingEdges(sg2.nodeSets);
                this.targetGraph.equCutpairs.Add(sg2.outgoingEdges);
                this.targetGraph.equSubgraphs.Add(sg2);

                sr.Close();
            }
        }
        #endregion

        #region Export PDF Graph

        /// <summary>
        /// Writes PostScript commands (setpagedevice, moveto, arc) to the given file. The extent
        /// loop treats bounding-box corners points3[0] and points3[6] as the minimum and maximum in
        /// x and y.
        /// </summary>
        public void ExportGraphPDFs(string filename)
        {
            double min_x = double.MaxValue, min_y = double.MaxValue;
            double max_x = double.MinValue, max_y = double.MinValue;
            foreach (var modelGraphNode in this.modelGraph.graphNodes)
            {
                ModelGraphNode node = modelGraphNode;

                double x1, y1, x2, y2;
                x1 = node.meshComponent.boundingBox.points3[0].pos.x;
                y1 = node.meshComponent.boundingBox.points3[0].pos.y;
                x2 = node.meshComponent.boundingBox.points3[6].pos.x;
                y2 = node.meshComponent.boundingBox.points3[6].pos.y;
                min_x = min_x < x1 ? min_x : x1;
                max_x = max_x > x2 ? max_x : x2;
                min_y = min_y < y1 ? min_y : y1;
                max_y = max_y > y2 ? max_y : y2;
            }

            // Coordinates are scaled by 100, with 10 units added to the width and 20 to the
            // height. trans moves the minimum to about 5. For example, min_x = -1 and max_x = 2
            // give width 310 and trans.x = 105, so x = -1 maps to 5.
            int width = (int)((max_x - min_x) * 100) + 10;
            int height = (int)((max_y - min_y) * 100) + 20;
            Vector2d trans = new Vector2d(-(int)(min_x * 100 - 5), -(int)(min_y * 100 - 5));

            StreamWriter sw = new StreamWriter(filename);
            // The page size is set from the extents. The zero translate leaves the origin where it
            // is.
            sw.WriteLine("<</PageSize[" + width + " " + height + "]>>setpagedevice");
            sw.WriteLine("0 0 translate");

            Vector3d grayColor = new Vector3d(0.65, 0.65, 0.65);
            // Edges are drawn before nodes so the node circles are painted over the line ends.
            foreach (var modelGraphEdge in this.modelGraph.graphEdges)
            {
                // We don't need faces.
                // Only draw lines and connection nodes in graph.
                Vector3d one = modelGraphEdge.conntectingNodes[0].meshComponent.boundingBox.center.pos;
                Vector3d two = modelGraphEdge.conntectingNodes[1].meshComponent.boundingBox.center.pos;

                Vector2d onePos = new Vector2d(one.x, one.y);
                onePos *= 100;
                onePos += trans;
                sw.WriteLine("newpath");
                // x is mirrored as width minus x, which flips the drawing horizontally. For
                // example, 5 becomes 305 on a 310-wide page.
                onePos.x = width - onePos.x;
                sw.Write(onePos.x + " ");
                sw.Write(onePos.y + " ");
                sw.Write("moveto ");

                Vector2d twoPos = new Vector2d(two.x, two.y);
                twoPos *= 100;
                twoPos += trans;
                twoPos.x = width - twoPos.x;
                sw.Write(twoPos.x + " ");
                sw.Write(twoPos.y + " ");
                sw.Write("lineto ");

                sw.WriteLine("{0} {1} {2} {3}", grayColor[0], grayColor[1], grayColor[2], "setrgbcolor");
                sw.WriteLine("1 setlinewidth");
                sw.WriteLine("stroke");
            }

            // Draw a node as a points
            int rad = 3;
            // Each node is a circle of radius 3 at its bounding-box center. gsave saves the path
            // and the gray color, fill paints the inside in the node-type color, and grestore
            // brings the path back so stroke outlines it in gray.
            foreach (var modelGraphNode in this.modelGraph.graphNodes)
            {
                ModelGraphNode node = modelGraphNode;
                Vector3d one = node.meshComponent.boundingBox.center.pos;

                Vector2d onePos = new Vector2d(one.x, one.y);
                sw.WriteLine("newpath");

                // colorMall is indexed by nodeType, so it needs an entry for every node type
                // present.
                System.Drawing.Color col = colorMall[node.nodeType];
                sw.WriteLine("{0} {1} {2} {3}", grayColor[0], grayColor[1], grayColor[2], "setrgbcolor");

                sw.WriteLine("0.3 setlinewidth");

                onePos *= 100;
                onePos += trans;
                onePos.x = width - onePos.x;
                sw.Write(onePos.x + " ");
                sw.Write(onePos.y + " ");
                sw.Write(rad + " ");

                int start_angle = 0, end_angle = 360;
                sw.Write(start_angle + " " + end_angle + " ");
                sw.WriteLine("arc closepath");
                sw.WriteLine("gsave");

                Vector3d grayColorrr = new Vector3d(col.R / 255.0, col.G / 255.0, col.B / 255.0);
                sw.Write("{0} {1} {2} {3}", grayColorrr[0], grayColorrr[1], grayColorrr[2], "setrgbcolor ");

                sw.WriteLine("fill");
                sw.WriteLine("grestore");
                sw.WriteLine("stroke");
            }

            sw.Close();
        }
        #endregion

        #region Export Subgraph
        /// <summary>
        /// Export the ps files for a pair of subgraphs
        /// </summary>
        public void ExportSubgGraphPairToPSFiles(string foldername, int sgIndex)
        {
            // The extents cover both graphs, so the two pages share one size and one translation
            // and line up when compared. The height margin here is 10 rather than 20.
            ModelGraph p = this.sourceGraph;
            ModelGraph h = this.targetGraph;

            double min_x = double.MaxValue, min_y = double.MaxValue;
            double max_x = double.MinValue, max_y = double.MinValue;
            foreach (var modelGraphNode in p.graphNodes)
            {
                ModelGraphNode node = modelGraphNode;

                double x1, y1, x2, y2;
                x1 = node.meshComponent.boundingBox.points3[0].pos.x;
                y1 = node.meshComponent.boundingBox.points3[0].pos.y;
                x2 = node.meshComponent.boundingBox.points3[6].pos.x;
                y2 = node.meshComponent.boundingBox.points3[6].pos.y;
                min_x = min_x < x1 ? min_x : x1;
                max_x = max_x > x2 ? max_x : x2;
                min_y = min_y < y1 ? min_y : y1;
                max_y = max_y > y2 ? max_y : y2;
            }
            foreach (var modelGraphNode in h.graphNodes)
            {
                ModelGraphNode node = modelGraphNode;

                double x1, y1, x2, y2;
                x1 = node.meshComponent.boundingBox.points3[0].pos.x;
                y1 = node.meshComponent.boundingBox.points3[0].pos.y;
                x2 = node.meshComponent.boundingBox.points3[6].pos.x;
                y2 = node.meshComponent.boundingBox.points3[6].pos.y;
                min_x = min_x < x1 ? min_x : x1;
                max_x = max_x > x2 ? max_x : x2;
                min_y = min_y < y1 ? min_y : y1;
                max_y = max_y > y2 ? max_y : y2;
            }

            int width = (int)((max_x - min_x) * 100) + 10;
            int height = (int)((max_y - min_y) * 100) + 10;
            Vector2d trans = new Vector2d(-(int)(min_x * 100 - 5), -(int)(min_y * 100 - 5));

            // The output files are subgraph_i_a.ps for the source side and subgraph_i_b.ps for the
            // target side.
            int i = sgIndex;
            string filename = foldername + "subgraph_" + i;
            Subgraph a_sg = this.sourceGraph.equSubgraphs[i];
            Subgraph b_sg = this.targetGraph.equSubgraphs[i];

            // Export a
            filename += "_a" + ".ps";
            WriteASubgraphToPSFile(filename, p, a_sg, width, height, trans);

            // Export b
            filename = foldername + "subgraph_" + i;
            filename += "_b" + ".ps";
            WriteASubgraphToPSFile(filename, h, b_sg, width, height, trans);
        }

        /// <summary>
        /// Does not mirror x. Edges in the subgraph's outgoingEdges are drawn red with width 1, and
        /// all other edges are gray with width 0.5. Nodes in nodeSets are filled blue with radius
        /// 3.6, and the others are filled gray with radius 3.
        /// </summary>
        public void WriteASubgraphToPSFileUsingTwoColors(string filename, ModelGraph mg, Subgraph sg, int width, int height, Vector2d startvec)
        {
            StreamWriter sw = new StreamWriter(filename);
            sw.WriteLine("<</PageSize[" + width + " " + height + "]>>setpagedevice");
            sw.WriteLine("0 0 translate");

            Vector3d grayColor = new Vector3d(0.65, 0.65, 0.65);
            Vector3d redColor2 = new Vector3d(0.8, 0.0, 0.0);

            foreach (var modelGraphEdge in mg.graphEdges)
            {
                // We don't need faces.
                // Only draw lines and connection nodes in graph.
                Vector3d one = modelGraphEdge.conntectingNodes[0].meshComponent.boundingBox.center.pos;
                Vector3d two = modelGraphEdge.conntectingNodes[1].meshComponent.boundingBox.center.pos;

                Vector2d onePos = new Vector2d(one.x, one.y);
                onePos *= 100;
                onePos += startvec;
                sw.WriteLine("newpath");
                sw.Write(onePos.x + " ");
                sw.Write(onePos.y + " ");
                sw.Write("moveto ");

                Vector2d twoPos = new Vector2d(two.x, two.y);
                twoPos *= 100;
                twoPos += startvec;
                sw.Write(twoPos.x + " ");
                sw.Write(twoPos.y + " ");
                sw.Write("lineto ");

                if (sg.outgoingEdges.Contains(modelGraphEdge))
                {
                    sw.WriteLine("{0} {1} {2} {3}", redColor2[0], redColor2[1], redColor2[2], "setrgbcolor");
                    sw.WriteLine("1 setlinewidth");
                }
                else
                {
                    sw.WriteLine("{0} {1} {2} {3}", grayColor[0], grayColor[1], grayColor[2], "setrgbcolor");
                    sw.WriteLine("0.5 setlinewidth");
                }
                sw.WriteLine("stroke");
            }

            // Draw a node as a points
            int rad = 3;
            Vector3d blueColor = new Vector3d(0.1, 0.1, 0.8);
            foreach (var modelGraphNode in mg.graphNodes)
            {
                ModelGraphNode node = modelGraphNode;
                Vector3d one = node.meshComponent.boundingBox.center.pos;

                Vector2d onePos = new Vector2d(one.x, one.y);
                sw.WriteLine("newpath");

                Vector3d creatingColor = grayColor;
                if (sg.nodeSets.Contains(node))
                    creatingColor = blueColor;

                // The outline color stays gray for every node. creatingColor is applied only to
                // the fill inside gsave and grestore.
                sw.WriteLine("{0} {1} {2} {3}", grayColor[0], grayColor[1], grayColor[2], "setrgbcolor");
                sw.WriteLine("0.3 setlinewidth");
                onePos *= 100;
                onePos += startvec;
                sw.Write(onePos.x + " ");
                sw.Write(onePos.y + " ");
                if (sg.nodeSets.Contains(node))
                    sw.Write((rad * 1.2) + " ");
                else
                    sw.Write(rad + " ");

                int start_angle = 0, end_angle = 360;
                sw.Write(start_angle + " " + end_angle + " ");
                sw.WriteLine("arc closepath");
                sw.WriteLine("gsave");
                sw.Write("{0} {1} {2} {3}", creatingColor[0], creatingColor[1], creatingColor[2], "setrgbcolor ");

                sw.WriteLine("fill");
                sw.WriteLine("grestore");
                sw.WriteLine("stroke");
            }

            sw.Close();
        }

        /// <summary>
        /// Mirrors x like ExportGraphPDFs. Cut edges are drawn red and thicker. Every node's fill
        /// comes from colorMall by node type, so subgraph nodes stand out only by their 3.6 radius
        /// against 3.
        /// </summary>
        public void WriteASubgraphToPSFile(string filename, ModelGraph mg, Subgraph sg, int width, int height, Vector2d startvec)
        {
            StreamWriter sw = new StreamWriter(filename);
            sw.WriteLine("<</PageSize[" + width + " " + height + "]>>setpagedevice");
            sw.WriteLine("0 0 translate");

            Vector3d grayColor = new Vector3d(0.65, 0.65, 0.65);
            Vector3d redColor = new Vector3d(0.8, 0.0, 0.0);

            foreach (var modelGraphEdge in mg.graphEdges)
            {
                // We don't need faces.
                // Only draw lines and connection nodes in graph.
                Vector3d one = modelGraphEdge.conntectingNodes[0].meshComponent.boundingBox.center.pos;
                Vector3d two = modelGraphEdge.conntectingNodes[1].meshComponent.boundingBox.center.pos;

                Vector2d onePos = new Vector2d(one.x, one.y);
                onePos *= 100;
                onePos += startvec;
                onePos.x = width - onePos.x;
                sw.WriteLine("newpath");
                sw.Write(onePos.x + " ");
                sw.Write(onePos.y + " ");
                sw.Write("moveto ");

                Vector2d twoPos = new Vector2d(two.x, two.y);
                twoPos *= 100;
                twoPos += startvec;
                twoPos.x = width - twoPos.x;
                sw.Write(twoPos.x + " ");
                sw.Write(twoPos.y + " ");
                sw.Write("lineto ");

                // Membership is tested with List.Contains against the subgraph's outgoing edge
                // list, and only those edges get the red, width-1 style.
                if (sg.outgoingEdges.Contains(modelGraphEdge))
                {
                    sw.WriteLine("{0} {1} {2} {3}", redColor[0], redColor[1], redColor[2], "setrgbcolor");
                    sw.WriteLine("1 setlinewidth");
                }
                else
                {
                    sw.WriteLine("{0} {1} {2} {3}", grayColor[0], grayColor[1], grayColor[2], "setrgbcolor");
                    sw.WriteLine("0.5 setlinewidth");
                }
                sw.WriteLine("stroke");
            }

            // Draw a node as a points
            int rad = 3;
            Vector3d blueColor = new Vector3d(0.1, 0.1, 0.8);
            foreach (var modelGraphNode in mg.graphNodes)
            {
                ModelGraphNode node = modelGraphNode;
                Vector3d one = node.meshComponent.boundingBox.center.pos;

                Vector2d onePos = new Vector2d(one.x, one.y);
                sw.WriteLine("newpath");

                Vector3d creatingColor = grayColor;
                if (sg.nodeSets.Contains(node))
                    creatingColor = blueColor;

                sw.WriteLine("{0} {1} {2} {3}", grayColor[0], grayColor[1], grayColor[2], "setrgbcolor");
                sw.WriteLine("0.3 setlinewidth");
                onePos *= 100;
                onePos += startvec;
                onePos.x = width - onePos.x;
                sw.Write(onePos.x + " ");
                sw.Write(onePos.y + " ");
                if (sg.nodeSets.Contains(node))
                    sw.Write((rad * 1.2) + " ");
                else
                    sw.Write(rad + " ");

                int start_angle = 0, end_angle = 360;
                sw.Write(start_angle + " " + end_angle + " ");
                sw.WriteLine("arc closepath");
                sw.WriteLine("gsave");

                // This replaces the membership color chosen above, so the fill depends on the node
                // type.
                System.Drawing.Color col = colorMall[node.nodeType];
                creatingColor = new Vector3d(col.R / 255.0, col.G / 255.0, col.B / 255.0);
                sw.Write("{0} {1} {2} {3}", creatingColor[0], creatingColor[1], creatingColor[2], "setrgbcolor ");

                sw.WriteLine("fill");
                sw.WriteLine("grestore");
                sw.WriteLine("stroke");
            }

            sw.Close();
        }
        #endregion

        #region Edge order
        /// <summary>
        /// CompleteAdjEdgesByCycles(false) runs first so that each edge's adjEdges list is filled
        /// in. For every edge, the output gives a 1-based position in graphEdges order, the two
        /// node names, and then the edgeIdx of each adjacent edge. The position idx is counted
        /// separately from edgeIdx.
        /// </summary>
        public void ExportEdgeOrder(string pathname)
        {
            string folderName = pathname;
            if (!Directory.Exists(folderName))
                Directory.CreateDirectory(folderName);
            string filename = folderName + this.modelGraph.objfilename + "_edgeOrder_index.txt";

            StreamWriter sw = new StreamWriter(filename);
            int idx = 1;
            this.modelGraph.CompleteAdjEdgesByCycles(false);
            foreach (var graphEdge in this.modelGraph.graphEdges)
            {
                sw.WriteLine("Edge " + idx + ": " + graphEdge.conntectingNodes[0].name + " " + graphEdge.conntectingNodes[1].name);
                sw.WriteLine("Neighoring edgs:");

                foreach (var modelGraphEdge in graphEdge.adjEdges)
                {
                    sw.WriteLine(modelGraphEdge.edgeIdx);
                }
                idx++;
            }
            sw.Close();
        }
        #endregion

        /// <summary>
        /// An existing graph with components is rebuilt through FormGraph. Otherwise a new graph is
        /// built from this.meshComponents, takes the current mesh, and gets a fresh
        /// visContactPoints list. In the first branch, edge positions are appended to the existing
        /// visContactPoints list.
        /// </summary>
        public void InitializeModelGraph()
        {
            // read the files into modelgraph.
            if (this.modelGraph != null && this.modelGraph.meshComponents.Count > 0)
            {
                this.modelGraph.FormGraph();
            }
            else
            {
                this.modelGraph = new ModelGraph(this.meshComponents);
                this.modelGraph.mesh = meshRecord.Mesh;
                this.visContactPoints = new List<Vector3d>();
            }

            if (this.modelGraph.graphEdges != null)
            {
                for (int i = 0; i < this.modelGraph.graphEdges.Count; i++)
                    this.visContactPoints.Add(this.modelGraph.graphEdges[i].pos);
            }
        }
        /// <summary>
        /// Does nothing when modelGraphs is empty. Otherwise it wraps the graphs in a GraphGroup
        /// and calls MakeSelfCopy on each of its kid graphs.
        /// </summary>
        public void ConstructGraphGroup()
        {
            if (this.modelGraphs.Count == 0) return;

            this.graphGroup = new GraphGroup(this.modelGraphs);
            for (int j = 0; j < this.graphGroup.kidModelGraphs.Count; j++)
            {
                this.graphGroup.kidModelGraphs[j].MakeSelfCopy();
            }
        }

        #region Model group operation
        /// <summary>
        /// mIndex must be a valid index into kidModelGraphs. The chosen graph's mesh is wrapped in
        /// a MeshRecord carrying its file and object names and made the current model before
        /// meshComponents and ground contact are taken from it. Contact points are then rebuilt
        /// from the edge positions, and Refresh repaints the control.
        /// </summary>
        public void SwitchModel(int mIndex)
        {
            this.modelGraph = this.graphGroup.kidModelGraphs[mIndex];
            MeshRecord m_mr = new MeshRecord(this.modelGraph.mesh);
            m_mr.Filename = this.modelGraph.meshfile;
            m_mr.objName = this.modelGraph.objfilename;
            this.ChangeCurrentModel(m_mr);

            this.meshComponents = this.modelGraph.meshComponents;
            this.FindGroundTouching(this.modelGraph);

            this.mcIdx = 80;
            this.visContactPoints = new List<Vector3d>();
            for (int i = 0; i < this.modelGraph.graphEdges.Count; i++)
                this.visContactPoints.Add(this.modelGraph.graphEdges[i].pos);

            this.Refresh();
        }

        /// <summary>
        /// Find the mesh component with the given component index
        /// </summary>
        public MeshComponent MCMap(List<MeshComponent> mcs, int index)
        {
            // A linear scan returns the first component whose componentIndex matches, or null when
            // there is none.
            MeshComponent mct = null;

            foreach (var meshComponent in mcs)
            {
                if (meshComponent.componentIndex == index)
                {
                    mct = meshComponent;
                    break;
                }
            }
            return mct;
        }

        /// <summary>
        /// For every node, the mesh vertex positions and bounding box are refreshed and handled is
        /// cleared. Then each edge's position is updated and its updated flag cleared. Nodes whose
        /// edges list is null are skipped after their own update.
        /// </summary>
        public void UpdateModel()
        {
            foreach (var modelGraphNode in this.modelGraph.graphNodes)
            {
                ModelGraphNode node = modelGraphNode;
                node.meshComponent.mesh.UpdateVertexPos();
                node.meshComponent.boundingBox.Update();
                node.meshComponent.handled = false;

                if (node.edges == null)
                    continue;

                foreach (var edge in node.edges)
                {
                    edge.UpdatePos();
                    edge.updated = false;
                }
            }
        }
        #endregion
    }
}
