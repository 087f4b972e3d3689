/*
 * Reads and writes the text files that hold spatial component graphs, their contacts, face
 * segmentations and per-model graphs, draws the ground grid, and switches the view between loaded
 * models. Spatial graphs go to and from .\data\spatialGraphs.txt. LoadContacts relies on the graph
 * list, lookup map and node mesh components built by LoadSpatialGraphs, so it must run after it.
 * Per-model .seg and .graph files sit in a graphfiles folder beside the model, and the .graph
 * loader pairs its entries with the current meshComponents by position. Loading a model graph
 * translates its meshes so their minimum corner sits at the origin, and every model change
 * re-places the ground grid at the current mesh's lowest y. ConstructGraphGroup builds the group
 * of kid model graphs and their subgraph searches, which SwitchModel then reads from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows;
using MyGeometry;
using SmartArrangement;
using System.IO;
using System.Drawing.Imaging;


namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Writes every graph in spatialgraphs except the one for the current mesh, then the
        /// current componentGraph last, so saving replaces the current mesh's earlier entry instead
        /// of duplicating it. The file is overwritten on each call. Each block is a "# meshfile
        /// classname" header, one "n" line per node and one "e" line per edge, all space-separated,
        /// so mesh paths and names must hold no spaces or tabs to be read back by
        /// LoadSpatialGraphs.
        /// </summary>
        public void SaveComponentsGraph(string classname)
        {
            //save mesh components graph
            if (this.componentGraph == null) {
                // Without a component graph nothing is written and the existing file is left as it
                // is.
                Program.OutputText("not saving component graph...", true);
                return;
            }
            string filename = ".\\data\\spatialGraphs.txt";  //for previous segmentation data
            StreamWriter w = new StreamWriter(filename);
            string currname = meshRecord.Filename;
            // Builds the key under which the current mesh is stored: only the file name is kept
            // and prefixed with the components folder, e.g. "C:\models\chair.obj" gives
            // ".\data\components\chair.obj". With no backslash, LastIndexOf returns -1 and the
            // whole name is kept.
            int idx = currname.LastIndexOf('\\');
            currname = currname.Substring(idx + 1, currname.Length - idx - 1);
            currname = ".\\data\\components\\" + currname;
            
            if(spatialgraphs!=null)
                foreach (ComponentGraph graph in spatialgraphs)
                {
                    // Matching is by exact string, so the same file spelled with a different path
                    // is not recognised as the current mesh.
                    if (graph.meshfile == currname) continue;

                    w.WriteLine("# "+graph.meshfile+" "+graph.classname); //contain head line
                    foreach (ComponentGraphNode node in graph.nodes)
                    {
                        w.Write("n " + node.meshfile + " " + node.name + " ");
                        // Node line layout: meshfile, name, index, position x y z, then scale x y
                        // z, the field order LoadSpatialGraphs reads by position.
                        w.Write(node.index + " " + node.pos.x + ' ' + node.pos.y + ' ' + node.pos.z + ' ');
                        w.Write(node.scale.x + " " + node.scale.y + " " + node.scale.z + "\n");
                    }
                    foreach (ComponentGraphEdge edge in graph.edges)
                    {
                        w.Write("e ");
                        // Endpoints are written as node.index values, which the loader uses as
                        // positions in the block's node list, so they must match the order the
                        // nodes are written in.
                        w.Write(edge.start.index + " ");
                        w.Write(edge.end.index + " ");
                        // The type is written by enum name and directional as True or False, the
                        // forms the loader's switch and bool.Parse accept.
                        w.Write(edge.type.ToString() + " ");
                        w.Write(edge.directional.ToString() + "\n");
                    }
                    //////symmetry 
                    foreach (ComponentGraphNode node in graph.nodes) node.tag = false;
                    // The tag marks nodes whose symmetry pair has already been written; both ends
                    // are tagged so each pair produces one "Symmetry" edge instead of two.
                    foreach (ComponentGraphNode node in graph.nodes)
                    {
                        if (node.tag) continue;
                        if (node.symmetry != null)
                        {
                            node.tag = node.symmetry.tag = true;
                            w.Write("e ");
                            w.Write(node.index + " ");
                            w.Write(node.symmetry.index + " ");
                            w.Write("Symmetry False\n");
                        }
                    }
                    // Tags are cleared afterwards so no node stays marked once the block is
                    // written.
                    foreach (ComponentGraphNode node in graph.nodes) node.tag = false;
                }

            // The current graph is written under the class name passed in.
            w.WriteLine("# " + currname + " " + classname); //contain head line
            foreach (ComponentGraphNode node in componentGraph.nodes)
            {
                w.Write("n " + node.meshfile + " " + node.name + " ");
                w.Write(node.index + " " + node.pos.x + ' ' + node.pos.y + ' ' + node.pos.z + ' ');
                w.Write(node.scale.x + " " + node.scale.y + " " + node.scale.z + "\n");
            }
            foreach (ComponentGraphEdge edge in componentGraph.edges)
            {
                w.Write("e ");
                w.Write(edge.start.index + " "); 
                w.Write(edge.end.index + " ");
                w.Write(edge.type.ToString() + " ");
                w.Write(edge.directional.ToString() + "\n");
            }
            w.Close();
            Program.OutputText("saved mesh component graph to " + filename, true);
        }

        /// <summary>
        /// Writes the contacts of every spatial graph other than currgraph, then currgraph's own
        /// contacts last, overwriting .\data\contacts.txt. Each block is "# meshfile count"
        /// followed by count lines of "x y z i j", where i and j are the node indices of the two
        /// components the contact joins; LoadContacts reads exactly this layout.
        /// </summary>
        public void SaveCurrGraphContacts()
        {
            //save mesh components graph
            if (this.currgraph == null || this.currgraph.contacts == null)
            {
                Program.OutputText("not saving contacts ...", true);
                return;
            }
            string filename = ".\\data\\contacts.txt";
            StreamWriter w = new StreamWriter(filename);
            string currname = currgraph.meshfile;

            if (spatialgraphs != null)
                foreach (ComponentGraph graph in spatialgraphs)
                {
                    // Graphs with no contact list get no block at all, so LoadContacts leaves them
                    // without contacts.
                    if (graph == currgraph || graph.contacts == null) continue;

                    w.WriteLine("# " + graph.meshfile + " " + graph.contacts.Count); //contain head line
                    foreach (Contact contact in graph.contacts)
                    {
                        w.Write(contact.pos.x + " " + contact.pos.y + " " + contact.pos.z + " ");
                        // Only the first two connecting components are recorded for each contact.
                        w.Write(contact.conntectingComponents[0].node.index + " ");
                        w.WriteLine(contact.conntectingComponents[1].node.index);
                    }
                }

            w.WriteLine("# " + currgraph.meshfile + " " + currgraph.contacts.Count); //contain head line
            foreach (Contact contact in currgraph.contacts)
            {
                w.Write(contact.pos.x + " " + contact.pos.y + " " + contact.pos.z + " ");
                w.Write(contact.conntectingComponents[0].node.index + " ");
                w.WriteLine(contact.conntectingComponents[1].node.index);
            }
                
            
            w.Close();
            Program.OutputText("saved contacts to " + filename, true);
        }

        //load precomputed contacts, if exits, then do not use acc for contact points detection
        public void LoadContacts()
        {
            // Each header's mesh file is looked up in graphlookupmap and its nodes' meshComponent
            // fields are used, both filled by LoadSpatialGraphs. A missing file leaves every graph
            // unchanged.
            string filename = ".\\data\\contacts.txt";
            if (!File.Exists(filename)) return;

            char[] spliter = { ' ', '\t' };
            string str = "";
            StreamReader r = new StreamReader(filename);

            while (r.Peek() > -1)
            {
                str = r.ReadLine();
                string[] words = str.Split(spliter);
                // Only "#" lines start a block; the contact lines are read inside the block by
                // count, and any other line is ignored.
                switch (words[0].ToLower())
                {
                    case "#":
                        // A mesh file that has no graph in spatialGraphs.txt throws
                        // KeyNotFoundException here.
                        int graphindex = graphlookupmap[words[1]];
                        ComponentGraph graph = spatialgraphs[graphindex];
                        // Example: "# .\data\components\chair.obj 3" makes the next three lines
                        // contacts of the chair graph.
                        int contactNum = int.Parse(words[2]);  //get contact number
                        for (int i = 0; i < contactNum; i++)
                        {
                            str = r.ReadLine();
                            words = str.Split(spliter);
                            double x = double.Parse(words[0]);
                            double y = double.Parse(words[1]);
                            double z = double.Parse(words[2]);
                            int idx1 = int.Parse(words[3]);
                            int idx2 = int.Parse(words[4]);

                            Contact newcontact = new Contact(new Vector3d(x, y, z));
                            // The stored node numbers index graph.nodes by position, so they must
                            // equal the nodes' positions in that list.
                            newcontact.AddComponent(graph.nodes[idx1].meshComponent);
                            newcontact.AddComponent(graph.nodes[idx2].meshComponent);
                            // Each contact joins the mesh components of exactly the two listed
                            // nodes.
                            graph.AddContact(newcontact);
                        }
                        break;
                    default:
                        break;
                }
            }
            r.Close();
        }
        //load mesh components graph
        public static void LoadSpatialGraphs()
        {
            // Rebuilds spatialgraphs and both lookup maps from scratch, then reads the mesh file
            // of every node. graphlookupmap maps each header's mesh file to the graph's position
            // in spatialgraphs; graphnodelookupmap maps each node's mesh file to the node. If the
            // file is missing, the existing lists are kept.
            string filename = ".\\data\\spatialGraphs.txt";
            if (!File.Exists(filename)) return;
            char[] spliter = { ' ', '\t' };
            string str = "";
            spatialgraphs = new List<ComponentGraph>();
            graphlookupmap = new Dictionary<string, int>();
            graphnodelookupmap = new Dictionary<string, ComponentGraphNode>();

            StreamReader r = new StreamReader(filename);
            ComponentGraph cg = null;
            int count = 0;
            while (r.Peek() > -1)
            {
                str = r.ReadLine();
                // index is reset for every line, so the node constructor always receives 0; the
                // node's real index comes from the fourth field below.
                int index = 0;  // for node
                string[] words = str.Split(spliter);
                switch (words[0].ToLower())
                {
                    case "#":
                        // count advances once per header and graphs are appended in header order,
                        // so the stored number equals the graph's position in spatialgraphs.
                        // Dictionary.Add throws on a repeated mesh file.
                        graphlookupmap.Add(words[1], count++);
                        // A graph is completed only when the next header arrives; the last one is
                        // finished after the loop.
                        if (cg != null)
                        {
                            cg.BuildAdjacency();
                            spatialgraphs.Add(cg);
                        }
                        cg = new ComponentGraph();
                        cg.meshfile = words[1];
                        int idx = cg.meshfile.LastIndexOf('\\');
                        // objfilename is the part after the last backslash, e.g.
                        // ".\data\components\chair.obj" gives "chair.obj".
                        cg.objfilename = cg.meshfile.Substring(idx + 1, cg.meshfile.Length - idx - 1);
                        // The class name is optional; a two-field header leaves classname unset.
                        if (words.Length > 2)   //there is class name
                            cg.classname = words[2];
                        index = 0;
                        break;
                    case "n":
                        ComponentGraphNode newnode = new ComponentGraphNode(index++);
                        newnode.meshfile = words[1];
                        // Node mesh files must be unique across the whole file, since Add throws
                        // on a repeated key.
                        graphnodelookupmap.Add(newnode.meshfile, newnode);
                        newnode.name = words[2];
                        newnode.index = int.Parse(words[3]);
                        newnode.colorIndex = DEFAULTCOLORINDEX;
                        // Fields 4 to 6 are the position and 7 to 9 the scale.
                        newnode.pos = new Vector3d(double.Parse(words[4]), double.Parse(words[5]), double.Parse(words[6]));
                        newnode.scale = new Vector3d(double.Parse(words[7]), double.Parse(words[8]), double.Parse(words[9]));
                        cg.nodes.Add(newnode);
                        break;
                    case "e":
                        // Endpoints are positions in the current graph's node list, so an edge
                        // must come after the nodes it names within the same block.
                        int idx0 = int.Parse(words[1]);
                        int idx1 = int.Parse(words[2]);
                        bool dir = bool.Parse(words[4]);
                        ComponentGraphEdge edge = new ComponentGraphEdge(cg.nodes[idx0], cg.nodes[idx1], dir);
                        // An unrecognised type name leaves the edge with its default type.
                        switch (words[3])
                        {
                            case "Contact":
                                edge.type = ComponentEdgeType.Contact;
                                break;
                            case "Symmetry":
                                edge.type = ComponentEdgeType.Symmetry;
                                break;
                            case "Underneath":
                                edge.type = ComponentEdgeType.Underneath;
                                break;
                            case "Upon":
                                edge.type = ComponentEdgeType.Upon;
                                break;
                        }
                        // An edge already in the list, as judged by Contains, is skipped.
                        if (!cg.edges.Contains(edge)) cg.edges.Add(edge);
                        break;
                    default:
                        break;
                }
            }
            if (cg != null)
            {
                cg.BuildAdjacency();
                spatialgraphs.Add(cg);
            }
            // Post-processing order per graph: graph number and host links are set, symmetry
            // partners are resolved for every node, then symmetry edges are removed and nodes
            // renumbered.
            int gidx = 0;
            foreach (ComponentGraph graph in spatialgraphs)
            {
                graph.graphIndex = gidx++;
                foreach (ComponentGraphNode node1 in graph.nodes)
                {
                    node1.hostgraph = graph;
                    node1.getSymmetry();
                }
                graph.RemoveSymmetryEdges();
                graph.SetNodeIndex();
            }
            // Self copies are taken only after every graph has been post-processed.
            foreach (ComponentGraph graph in spatialgraphs) graph.MakeSelfCopy();

            r.Close();
            //after reading mesh files and construct graph, load meshes
            foreach (ComponentGraph graph in spatialgraphs)
            {
                // Each node's own mesh file is read and moved by its stored position; only the
                // translation is applied.
                graph.meshComponents = new List<MeshComponent>();
                foreach (ComponentGraphNode node in graph.nodes)
                {
                    StreamReader r1 = new StreamReader(node.meshfile);
                    Mesh mesh = new MyGeometry.Mesh(r1, false);
                    r1.Close();
                    //apply transform
                    Matrix4d m = Matrix4d.TranslationMatrix(node.pos);
                    mesh.Transform(m);
                    node.meshComponent = new MeshComponent(mesh);
                    // The component and node point at each other, which LoadContacts relies on
                    // when it reads node.meshComponent.
                    node.meshComponent.node = node;
                    node.meshComponent.name = node.name;
                    graph.meshComponents.Add(node.meshComponent);
                }
            }
        }

        void AdjustGridOrientation()
        {
            // Places the ground grid at the current mesh's lowest point; axis 1 is always chosen,
            // so the grid lies in the plane y = minimum y.
            if (meshRecord == null) return;
            bottomPoint = meshRecord.Mesh.MinCoord();
            Vector3d boundingBox = meshRecord.Mesh.MaxCoord() - bottomPoint;
            int whichAxis = 1;
            SetGridOrientation(whichAxis);
        }

        void SetGridOrientation(int whichAxis)
        {
            // Sets three corners of a square of half-width gridWidth in the plane through
            // bottomPoint normal to the chosen axis: p1 is p0 moved along one edge, p2 is p0 moved
            // along the other. For axis 1 with gridWidth 5 and bottom y 0: p0 = (-5,0,5), p1 =
            // (5,0,5), p2 = (-5,0,-5). Any other axis value leaves the corners unchanged but is
            // still stored in gridAxis.
            switch (whichAxis)
            {
                case 0:
                    grid_p0 = new Vector3d(bottomPoint.x, -gridWidth, gridWidth);
                    grid_p1 = new Vector3d(bottomPoint.x, gridWidth, gridWidth);
                    grid_p2 = new Vector3d(bottomPoint.x, -gridWidth, -gridWidth);
                    break;
                case 1:
                    grid_p0 = new Vector3d(-gridWidth, bottomPoint.y, gridWidth);
                    grid_p1 = new Vector3d(gridWidth, bottomPoint.y, gridWidth);
                    grid_p2 = new Vector3d(-gridWidth, bottomPoint.y, -gridWidth);
                    break;
                case 2:
                    grid_p0 = new Vector3d(-gridWidth, gridWidth, bottomPoint.z);
                    grid_p1 = new Vector3d(gridWidth, gridWidth, bottomPoint.z);
                    grid_p2 = new Vector3d(-gridWidth, -gridWidth, bottomPoint.z);
                    break;
            }
            gridAxis = whichAxis;
        }

        public void SetModel(MeshRecord rec)
        {
            // Unlike ChangeCurrentModel, this also appends the record to meshes.
            meshRecord = rec;
            meshes.Add(rec);
            AdjustGridOrientation();
            Refresh();
        }

        public void ChangeCurrentModel(MeshRecord rec)
        {
            // Switches the displayed record without adding it to meshes; the grid is re-placed for
            // the new mesh before the repaint.
            meshRecord = rec;
            AdjustGridOrientation();
            Refresh();
        }

        void DrawGroundGrid()
        {
            // The square is split into 16 cells per side, giving 17 lines in each direction;
            // gridWidth 8 gives cells of width 1.
            int sections = 16;
            double totalWidth = 2 * gridWidth;
            double cellWidth = totalWidth / sections;

            //grid
            double dy = cellWidth;
            double dz = cellWidth;

            // Lighting is off so the lines keep their flat grey; it is switched on at the end
            // whatever its earlier state.
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);

	        Gl.glColor3ub (192, 192, 192);
	        Gl.glLineWidth (1.0f);
            Gl.glBegin(Gl.GL_LINES);
            // First set: lines from p0 to p1, stepped one cell at a time toward p2 (down z for
            // axes 0 and 1, down y for axis 2).
            for (int i = 0; i <= sections; i++)
            {
                switch (gridAxis)
                {
                    case 0:
                        Gl.glVertex3d(grid_p0.x, grid_p0.y, grid_p0.z - dz * i);
                        Gl.glVertex3d(grid_p1.x, grid_p1.y, grid_p1.z - dz * i);
                        break;
                    case 1:
                        Gl.glVertex3d(grid_p0.x, grid_p0.y, grid_p0.z - dz * i);
                        Gl.glVertex3d(grid_p1.x, grid_p1.y, grid_p1.z - dz * i);
                        break;
                    case 2:
                        Gl.glVertex3d(grid_p0.x, grid_p0.y - dy * i, grid_p0.z);
                        Gl.glVertex3d(grid_p1.x, grid_p1.y - dy * i, grid_p1.z);
                        break;
                }
            }
            Gl.glEnd();

            Gl.glBegin(Gl.GL_LINES);
            // Second set: lines from p0 to p2, stepped one cell at a time toward p1 (up y for axis
            // 0, up x for axes 1 and 2).
            for (int i = 0; i <= sections; i++)
            {
                switch (gridAxis)
                {
                    case 0:
                        Gl.glVertex3d(grid_p0.x, grid_p0.y + dy * i, grid_p0.z);
                        Gl.glVertex3d(grid_p2.x, grid_p2.y + dy * i, grid_p2.z);
                        break;
                    case 1:
                        Gl.glVertex3d(grid_p0.x + dy * i, grid_p0.y, grid_p0.z);
                        Gl.glVertex3d(grid_p2.x + dy * i, grid_p2.y, grid_p2.z);
                        break;
                    case 2:
                        Gl.glVertex3d(grid_p0.x + dy * i, grid_p0.y, grid_p0.z);
                        Gl.glVertex3d(grid_p2.x + dy * i, grid_p2.y, grid_p2.z);
                        break;

                }
            }
            Gl.glEnd();
            Gl.glLineWidth(1.0f);

            //texture
            if(txtureImage!=null) {
                // The textured quad is drawn only when an image is loaded, lifted 0.1 in y so it
                // sits just above the grid plane; GL_REPLACE uses the texel colours as they are,
                // ignoring the current colour.
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_NORMALIZE);

                Gl.glEnable(Gl.GL_TEXTURE_2D);
                Gl.glTexEnvi(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_MODE, Gl.GL_REPLACE);

                // Binds the first texture name held by the image object.
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, txtureImage.textureid[0]);

                Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2d(0.0, 0.0); Gl.glVertex3d(grid_p3.x, grid_p3.y + 0.1, grid_p3.z);
                Gl.glTexCoord2d(1.0, 0.0); Gl.glVertex3d(grid_p2.x, grid_p2.y + 0.1, grid_p2.z);
                Gl.glTexCoord2d(1.0, 1.0); Gl.glVertex3d(grid_p0.x, grid_p0.y + 0.1, grid_p0.z);
                Gl.glTexCoord2d(0.0, 1.0); Gl.glVertex3d(grid_p1.x, grid_p1.y + 0.1, grid_p1.z);
                Gl.glEnd();

                Gl.glDisable(Gl.GL_TEXTURE_2D);
            }

            //turn on lighting
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        //save current mesh (modified)
        public void SaveCurrentMesh() {
            // Merges the non-null component meshes of modelGraph into one mesh and replaces
            // meshRecord with a new record built from it; nothing is written to disk here. This
            // local list hides the meshes field.
            List<Mesh> meshes = new List<Mesh>();
            foreach (MeshComponent c in modelGraph.meshComponents)
            {
                if (c.mesh != null) meshes.Add(c.mesh);
            }
            Mesh totalMesh = Mesh.CreateMesh(meshes);
            meshRecord = new MeshRecord(totalMesh);
        }

        //save the meshcomponments' detail information into one file
        public void SaveSegDetail()
        {
            // Writes the face count, then one "face component" line for each face index of each
            // component, numbering components by their order in meshComponents.
            if (meshRecord == null || meshComponents == null) return;

            string path = meshRecord.Filename;
            // Path rule shared by the per-model files: the folder before the last backslash plus
            // "\graphfiles\", then the name with its last four characters dropped. For
            // "D:\m\chair.obj", pos is 4 and the length is 14 - 5 - 4 = 5, giving
            // "D:\m\graphfiles\chair.seg".
            int pos = path.LastIndexOf("\\");
            string filename = path.Substring(0, pos);
            filename += "\\graphfiles\\";

            int objnameLen = path.Length - 5 - pos;
            filename += path.Substring(pos + 1, objnameLen);    // for the objfile name
            filename += ".seg";

            // The graphfiles folder must already exist, since StreamWriter does not create
            // folders.
            StreamWriter w = new StreamWriter(filename);
            w.WriteLine(meshRecord.Mesh.FaceCount);
            int componentIdx = 0;
            foreach (MeshComponent mc in meshComponents)
            {
                foreach (int idx in mc.faceIndex)
                {
                    w.WriteLine(idx + " " + componentIdx);
                }
                componentIdx++;
            }
            w.Close();
            Program.OutputText("saved file to" + filename, true);
        }

        public bool LoadSegDetail()
        {
            if (meshRecord == null) return false;

            string path = meshRecord.Filename;
            int pos = path.LastIndexOf("\\");
            string filename = path.Substring(0, pos);
            filename += "\\graphfiles\\";
            int objnameLen = path.Length - 5 - pos;
            filename += path.Substring(pos + 1, objnameLen);
            filename += ".seg";

            char[] spliter = { ' ', '\t' };
            string str = "";

            // The file is accepted only if its face count matches the loaded mesh.
            if (!File.Exists(filename)) return false;

            int[] list = new int[meshRecord.Mesh.FaceCount];
            StreamReader r = new StreamReader(filename);
            str = r.ReadLine();   // the first number

            string[] words = str.Split(spliter);
            int nF = int.Parse(words[0]);
            if (meshRecord.Mesh.FaceCount != nF)
            {
                Program.OutputText("Wrong face number!", true);
                return false;
            }
            // Exactly nF lines are read, so the file must hold one line per face; faces that never
            // appear keep component 0 because the new array starts zeroed.
            for (int i = 0; i < nF; i++)
            {
                str = r.ReadLine();
                words = str.Split(spliter);
                int faceIdx = int.Parse(words[0]);
                int cidx = int.Parse(words[1]);
                list[faceIdx] = cidx;
            }
            r.Close();
            // faceClusterIndex is replaced only after the whole file has been read.
            faceClusterIndex = list;
            Program.OutputText("loaded seg file", true);
            return true;
        }

        //save the graph file to file
        //format: 
        //number of nodes in mesh components:
        //(id_graphnode, color index, nodetype)
        //number of contacts:
        //id_mshcomp1 id_mshcomp2 contact x y z
        public void SaveModelGraphInfo()
        {
            // Writes two "#" description lines, the node count, one "i colorIdx nodeType" line per
            // component, the contact count, and one "c1 c2 x y z" line per contact.
            if (meshRecord == null || meshComponents == null) return;

            if (modelGraph == null || modelGraph.meshComponents.Count == 0) return;
            //path
            string path = meshRecord.Filename;
            int pos = path.LastIndexOf("\\");
            string filename = path.Substring(0, pos);
            filename += "\\graphfiles\\";
            int objnameLen = path.Length - 5 - pos;
            filename += path.Substring(pos + 1, objnameLen);    // for the objfile name
            filename += ".graph";

            StreamWriter w = new StreamWriter( filename );

            // The component count drives the node loop, so graphNodes must have at least as many
            // entries as meshComponents, with node i standing for component i.
            int nMSC = modelGraph.meshComponents.Count;

            int nContact = modelGraph.contacts.Count;
            w.WriteLine("#node number --- node index/color index/node type index");
            w.WriteLine("#edge number --- node 1/node 2");
            w.WriteLine( (nMSC) );
            for(int i=0; i<nMSC; i++) {
                int graphNode = i;
                int colorIdx = modelGraph.graphNodes[i].meshComponent.colorIdx;
                int nodeType = modelGraph.graphNodes[i].nodeType;
                w.WriteLine(graphNode + " " + colorIdx + " " + nodeType);
            }
            w.WriteLine(nContact);
            for (int i = 0; i < nContact; i++)
            {
                // Each contact must join exactly two components; otherwise a message box is shown
                // and writing stops there.
                if (modelGraph.contacts[i].conntectingComponents.Count != 2)
                {
                    MessageBox.Show("Wrong number of contacts components!");
                    return;
                }
                // Contacts store the components' componentIndex values, which LoadModelGraphInfo
                // uses as positions in meshComponents.
                int mscIdx1 = modelGraph.contacts[i].conntectingComponents[0].componentIndex;
                int mscIdx2 = modelGraph.contacts[i].conntectingComponents[1].componentIndex;
                Vector3d p = modelGraph.contacts[i].pos;
                w.Write(mscIdx1 + " " + mscIdx2 + " ");
                for (int j = 0; j < 3; j++) w.Write(p[j] + " ");
                w.WriteLine();
            }
            w.Close();
            Program.OutputText("saved graph file to" + filename, true);
        }

        public ModelGraph LoadModelGraphInfo()
        {
            // Builds a fresh ModelGraph over the current meshComponents from the .graph file
            // beside the model, then translates everything so the mesh's minimum corner is at the
            // origin. Returns null when there is no record, no file or no components.
            if (meshRecord == null) return null;
            //path
            string path = meshRecord.Filename;
            int pos = path.LastIndexOf("\\");
            string filename = path.Substring(0, pos);
            filename += "\\graphfiles\\";
            int objnameLen = path.Length - 5 - pos;
            filename += path.Substring(pos + 1, objnameLen);    // for the objfile name
            filename += ".graph";

            char[] spliter = { ' ', '\t' };
            string str = "";

            if (!File.Exists(filename)) return null;
            if (meshComponents.Count == 0) return null;
            
            ModelGraph newGraph = new ModelGraph();
            // Node i in the file is paired with meshComponents[i] and graphNodes[i] by position;
            // the stored node number only becomes componentIndex.
            newGraph.InitializeNodes(meshComponents);
            // The graph gets its own copy of the record's mesh, so the record mesh and the copy
            // are each transformed below.
            newGraph.mesh = new Mesh( meshRecord.Mesh );
            newGraph.meshfile = filename;   //goes into graph(loaded in saved way)
            newGraph.objfilename = path.Substring(pos + 1, objnameLen);
            
            StreamReader r = new StreamReader(filename);
            // Skips the two "#" description lines SaveModelGraphInfo writes first.
            r.ReadLine();
            r.ReadLine();

            str = r.ReadLine();
            string[] words = str.Split(spliter);
            int nMSC = int.Parse(words[0]);
            for (int i = 0; i < nMSC; i++) {
                str = r.ReadLine();
                words = str.Split(spliter);
                int graphNode = int.Parse(words[0]);
                int colorIdx = int.Parse(words[1]);
                int nodeType = int.Parse(words[2]);
                newGraph.meshComponents[i].componentIndex = graphNode;
                newGraph.meshComponents[i].colorIdx = colorIdx;
                newGraph.graphNodes[i].nodeType = nodeType;
                // nodesByType must already hold a list for every stored type value, or this
                // indexing fails.
                newGraph.nodesByType[nodeType].Add(newGraph.graphNodes[i]);
            }
            
            str = r.ReadLine();
            words = str.Split(spliter);
            int nContact = int.Parse(words[0]);
            newGraph.contacts = new List<Contact>();
            for (int i = 0; i < nContact; i++)
            {
                str = r.ReadLine();
                words = str.Split(spliter);
                int c1 = int.Parse(words[0]);
                int c2 = int.Parse(words[1]);
                // c1 and c2 are used as positions in meshComponents; the saver writes node i with
                // number i, so a save followed by a load keeps the pairs.
                MeshComponent mc1 = newGraph.meshComponents[c1];
                MeshComponent mc2 = newGraph.meshComponents[c2];
                Vector3d p = new Vector3d();
                for (int j = 0; j < 3; j++) p[j] = double.Parse(words[2 + j]);
                Contact cnt = new Contact(p);
                cnt.AddComponent(mc1);
                cnt.AddComponent(mc2);
                newGraph.contacts.Add(cnt);
            }
            r.Close();
            Program.OutputText("loaded graph file", true);
            //align mesh and graph
            Vector3d minpnt = newGraph.mesh.MinCoord();
            Matrix4d m = Matrix4d.TranslationMatrix(-1 * minpnt);
            // The grid is re-placed after the record mesh moves, so it ends at the new lowest y.
            meshRecord.Mesh.Transform( m );
            AdjustGridOrientation();
            newGraph.mesh.Transform(m);
            foreach (MeshComponent mc in newGraph.meshComponents)
            {
                mc.mesh.Transform(m);
                mc.mesh.UpdateVertexPos();
                mc.boundingBox.TransFromOld(m);
                mc.boundingBox.Update();
                //update contacts
                if (mc.contacts == null) continue;   //no contact points
                // A contact can be listed on more than one component; the updated flag makes each
                // one move once, not once per component.
                foreach (Contact cnt in mc.contacts)
                {
                    if (!cnt.updated)
                    {
                        cnt.Transform(m);
                        cnt.UpdatePos();
                        cnt.updated = true;
                    }
                }
            }
            //set status
            foreach (MeshComponent mc in newGraph.meshComponents)
            {
                // Flags are cleared afterwards so later passes start with every contact unmarked.
                if (mc.contacts == null) continue;   //no contact points
                foreach (Contact cnt in mc.contacts) cnt.updated = false;
            }

            // contactPnts is rebuilt from the positions of the loaded contacts.
            contactPnts = new List<Vector3d>();
            foreach (Contact c in newGraph.contacts) {
                contactPnts.Add(c.pos);
            }
            return newGraph;
        }

        public void LoadATypeOfModels(int itype)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////
        public void InitializeModelGraph()
        {
            // An existing graph with components is kept and FormGraph is run on it again;
            // otherwise a new graph is built from meshComponents around the record's own mesh, not
            // a copy as in LoadModelGraphInfo. contactPnts is rebuilt only for a new graph.
            if (modelGraph != null && modelGraph.meshComponents.Count > 0)
            {
                ConstructGraph();
            }
            else
            {
                modelGraph = new ModelGraph();
                modelGraph.InitializeNodes(meshComponents);
                modelGraph.mesh = meshRecord.Mesh;
                modelGraph.FormGraph();

                contactPnts = new List<Vector3d>();
                for (int i = 0; i < modelGraph.contacts.Count; i++) contactPnts.Add(modelGraph.contacts[i].pos);
            }
        }
        
        //Only need the contact graph generation part
        public void ConstructGraph()
        {
            modelGraph.FormGraph();
        }

        //Part for the searching: searching part, close part optimization, outliner optimization.
        public void ConstructGraphGroup()
        {
            // modelType 0 runs the subgraph searches and modelType 1 builds a dual graph and equal
            // cuts per graph; in both cases every kid graph then takes a self copy.
            if (modelGraphs.Count == 0) return;
            graphGroup = new GraphGroup(modelGraphs);
            
            if (modelType == 0)
            {
                //Initialization of subgraph set
                graphGroup.SearchSubgraphCandidates();
                
                graphGroup.semiSymSubgraphs = new List<List<Subgraph>>();

                foreach (ModelGraph kidModelGraph in graphGroup.kidModelGraphs)
                {
                    // Active nodes are the graph's nodes whose type is not in preGroupTypes.
                    kidModelGraph.activeNodes = new List<ModelGraphNode>();
                    for (int j = 0; j < kidModelGraph.graphNodes.Count; j++)
                    {
                        if (!kidModelGraph.preGroupTypes.Contains(kidModelGraph.graphNodes[j].nodeType))
                        {
                            kidModelGraph.activeNodes.Add(kidModelGraph.graphNodes[j]);
                        }
                    }
                
                    // Every set found is kept as replaceable, but only sets with at least one
                    // subgraph of mixed node types go to semiSymSubgraphs. A set whose subgraphs
                    // have types {1,1} and {1,2} is added; one with {1,1} and {2,2} is not.
                    List<List<Subgraph>> bb = graphGroup.SearchSymmetrySubgraphForOneGraph(kidModelGraph.graphIndex, 2);
                    kidModelGraph.replaceableSubgraphs.AddRange(bb);

                    //Only add semi-symmetric combinations, skip replaceable subgraphs with the same type
                    for (int i = 0; i < bb.Count; i++)
                    {
                        bool isSame = true;
                        for (int j = 0; j < bb[i].Count;j++)
                        {
                            Subgraph subg = bb[i][j];
                            int type = subg.nodeSets[0].nodeType;
                            foreach (ModelGraphNode node in subg.nodeSets)
                            {
                                if (node.nodeType != type)
                                {
                                    isSame = false;
                                    // The break leaves only the node loop; once isSame is false it
                                    // stays false for the rest of the set.
                                    break;
                                }
                            }
                        }
                        if (!isSame)
                        {
                            graphGroup.semiSymSubgraphs.Add(bb[i]);
                        }
                    }
                }
            }
            
            if (modelType == 1)
            {
                // The loop counts modelGraphs but indexes kidModelGraphs, so the two lists must be
                // the same length.
                for (int i = 0; i < modelGraphs.Count; i++)
                {
                    graphGroup.BuildDualGraph(i);
                    graphGroup.SearchEqualCuts(i);
                }
            }
            for (int i = 0; i < modelGraphs.Count; i++)
            {
                // Self copies are taken after the searches, for every model type.
                graphGroup.kidModelGraphs[i].MakeSelfCopy();
            }
            // Subgraph priorities are reset only for modelType 0.
            if(modelType == 0)
                //Reset subgraph priority
                ResetReplacebleSubgraphs();
        }

        public void SwitchModel(int mIndex)
        {
            // modelType 0 always restarts; for other types restart keeps its current value.
            if (modelType == 0)
                restart = true;
            if (modelGraph.originalGraph != null && restart)
            {
                modelGraph = modelGraph.originalGraph.Clone() as ModelGraph;
            }

            // The selected kid graph becomes the current graph; a view record is built from its
            // mesh and file names, and ChangeCurrentModel re-places the grid and repaints.
            modelGraph = graphGroup.kidModelGraphs[mIndex];
            
            MeshRecord rec = new MeshRecord(modelGraph.mesh);
            rec.Filename = modelGraph.meshfile;
            rec.objName = modelGraph.objfilename;
            ChangeCurrentModel(rec);
            meshComponents = modelGraph.meshComponents;
            // Per-model state is cleared here: staticRPX, staticRPY and deformTime, with mcIdx
            // reset further down.
            staticRPX = null;
            staticRPY = null;
            deformTime = 0;
            FindGroundTouching(modelGraph);
            meshComponents = modelGraph.meshComponents;

            if (modelType == 0)
            {
                //create two replaceable subgraphs
                UpdateReplaceableSubgraph(modelGraph.graphIndex, null);
                // Precomputed for each axis, 0, 1 and 2 in turn.
                PreComputerReplicableNodesXYZ(0);
                PreComputerReplicableNodesXYZ(1);
                PreComputerReplicableNodesXYZ(2);

                //create an original graph
                originalModelGraph = modelGraph.Clone() as ModelGraph;
                // The original graph is a clone of the graph as it is now, numbered with the count
                // of kid graphs, one past the last kid index, so its subgraphs cannot share a
                // graph index with any kid.
                originalModelGraph.dynamicReplaceableSubgraphs = new List<List<Subgraph>>();
                originalModelGraph.graphIndex = graphGroup.kidModelGraphs.Count;
                // For each dynamic set, the first subgraph is cloned, retagged with the original's
                // index, stored as a one-element set in the original and appended to the current
                // graph's set, so each set ends with the original's copy.
                for (int i = 0; i < modelGraph.dynamicReplaceableSubgraphs.Count; i++)
                {
                    List<Subgraph> allSubgraphInOneSet = new List<Subgraph>();
                    Subgraph subgraph = modelGraph.dynamicReplaceableSubgraphs[i][0];
                    Subgraph subgraph2 = subgraph.Clone() as Subgraph;
                    subgraph2.graphIdx = originalModelGraph.graphIndex;
                    allSubgraphInOneSet.Add(subgraph2);
                    originalModelGraph.dynamicReplaceableSubgraphs.Add(allSubgraphInOneSet);
                    modelGraph.dynamicReplaceableSubgraphs[i].Add(allSubgraphInOneSet[0]);
                }
            }
            
            //For semi-symmetric. Just split and equalize the simple graph.
            if (modelType == 1 && restart)
            {
                // modelType 1 splits the graph only on restart.
                SplitGraph();
            }
            mcIdx = 0;
            
            // contactPnts is rebuilt from the newly selected graph's contacts before the repaint.
            contactPnts = new List<Vector3d>();
            for (int i = 0; i < modelGraph.contacts.Count; i++) contactPnts.Add(modelGraph.contacts[i].pos);

            Refresh();
        }
    }
}
