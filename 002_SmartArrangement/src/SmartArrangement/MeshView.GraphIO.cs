/*
 * Saves component graphs and their contacts to two whitespace-separated text files under .\data,
 * reads them back into shared static state, and sets up and draws a ground grid under the current
 * mesh. LoadSpatialGraphs fills spatialgraphs and the lookup maps, finishes each graph, and then
 * loads every node's mesh file, translated to its stored position. LoadContacts depends on that
 * having run, because it resolves graphs through graphlookupmap and components through each node's
 * meshComponent. Both save methods rewrite their whole file, writing graphs already held in
 * spatialgraphs first and the current one last, so saving one mesh keeps the others. SetModel
 * calls AdjustGridOrientation, which sets the grid corners that DrawGroundGrid reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Tao.OpenGl;

using HeuristicLab.Analysis;
using System.IO;

using Emgu.CV.Structure;
using Tao.Platform.Windows;


using AglComponentGraph = System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>>;
using GraphEdge = System.Collections.Generic.KeyValuePair<int, int>;

using MyGeometry;

using System.Linq;
using Emgu.CV.CvEnum;


namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Colour index given to every node read by LoadSpatialGraphs.
        /// </summary>
        public static int DEFAULTCOLORINDEX = 10;
        public static System.Drawing.Color[] colorMall = null;
        public static float[][] materialMall = null;
        static int iCOLORINDEX = 0;
        public static int[][] vocabulary = null;
        public static float[][] kmeanscntrs = null;
        public static Dictionary<string, int> objfile2vocindexlookupmap = null;
        public static Dictionary<int, string> index2imgfilelookupmap = null;
        /// <summary>
        /// Maps a graph's mesh file path (the token after '#') to its position in spatialgraphs;
        /// LoadContacts uses it to find the graph a contact block belongs to.
        /// </summary>
        public static Dictionary<string, int> graphlookupmap = null;
        /// <summary>
        /// Maps each node's mesh file path to its node; because it is filled with Dictionary.Add,
        /// two nodes naming the same file in spatialGraphs.txt make LoadSpatialGraphs throw.
        /// </summary>
        public static Dictionary<string, ComponentGraphNode> graphnodelookupmap = null;
        public static int[] topmatches = null;

        /// <summary>
        /// Every graph read from spatialGraphs.txt, in file order; the save methods write these
        /// back so that rewriting one mesh's data keeps the rest.
        /// </summary>
        public static List<ComponentGraph> spatialgraphs = null;

        /// <summary>
        /// Half the side of the square ground grid, so the grid spans -2 to 2 on both horizontal
        /// axes.
        /// </summary>
        static double gridWidth = 2.0;
        
        public enum EnumOperationMode
        {
            Viewing,
            SelectPartEmbedPt,
            FitCircle3D,
            SpecifyContacts,
            VisGraphNodeNavigation,
            SelectPATripletEmbedPt,
            ComponentGrouping,
            Picking,
            Sketching,
            AddRelationGraphEdge,
            AddEraseSlotPoints,
            SelectCuboidMeshComponent,
            SplitCuboidComponent,
            FindSharpConcaveFurtherPoints
        }

        /// <summary>
        /// Writes spatialGraphs.txt as one block per graph: a line '# meshfile classname', then 'n
        /// meshfile name index px py pz sx sy sz' for each node and 'e start end type directional'
        /// for each edge. Returns without touching the file when componentGraph is null; otherwise
        /// the StreamWriter replaces the file's contents.
        /// </summary>
        public void SaveComponentsGraph(string classname)
        {
            if(componentGraph == null)
            {
                Program.OutputText("not saving component graph...", true);
                return;
            }

          
            string filename = ".\\data\\spatialGraphs.txt";

	  StreamWriter sw = new StreamWriter(filename);
	  string meshfile = meshRecord.Filename;
	    // Keeps only the file name and rebases it under .\data\components, e.g. "C:\m\chair.obj"
	    // becomes ".\data\components\chair.obj". With no backslash or slash, LastIndexOfAny gives -1 and the
	    // whole name is kept.
	    int pos = meshfile.LastIndexOfAny(new char[] { '\\', '/' });
	    meshfile = meshfile.Substring(pos+1,meshfile.Length-pos-1);
	  meshfile = ".\\data\\components\\" + meshfile;

	    
	//submit existing spatial graphs data in file since for a new mesh component graph it would relace it otherwise.
	    if(spatialgraphs!=null)            
	    {
		    foreach(ComponentGraph graph in spatialgraphs)
		    {
			    // The current mesh is matched by its rebased path, so its older copy in
			    // spatialgraphs is dropped here and written fresh from componentGraph at the end.
			    if(graph.meshfile == meshfile) //skip current mesh model
			    continue;

			    sw.WriteLine("# " + graph.meshfile + " " + graph.classname);
			    foreach(ComponentGraphNode node in graph.nodes)
			    {
				ComponentGraphNode cpnode = node;
				sw.Write("n " + cpnode.meshfile + " " + cpnode.name + " ");
				sw.Write(cpnode.index + " " + cpnode.pos.x + " " + cpnode.pos.y + " " + cpnode.pos.z + " " + cpnode.scale.x + " " + cpnode.scale.y + " " + cpnode.scale.z + "\n");
			    }

			    foreach(ComponentGraphEdge edge in graph.edges)
			    {
				ComponentGraphEdge cpedge = edge;
				sw.Write("e ");  //edge
				sw.Write(cpedge.start.index + " " + cpedge.end.index + " " + cpedge.type.ToString() + " " + cpedge.directional.ToString() + "\n");
			    }

			    // Clears the tags so the next pass can mark symmetric pairs. Each pair is then
			    // written as a single 'e a b Symmetry False' line, from whichever node of the pair
			    // comes first; for example, nodes 2 and 5 that name each other give only 'e 2 5
			    // Symmetry False'.
			    foreach(ComponentGraphNode node in graph.nodes)
				node.tag = false;
			    foreach(ComponentGraphNode node in graph.nodes)
			    {
				ComponentGraphNode cpnode = node;
				if(cpnode.tag)
				    continue;

				if(cpnode.symmetry != null)
				{
				    cpnode.tag = cpnode.symmetry.tag = true;

				    sw.Write("e ");  //edge
				    sw.Write(cpnode.index + " " + cpnode.symmetry.index + " Symmetry False\n");
				}

			    }

			    // Resets the tags again so the marks from the symmetry pass are not left on the
			    // nodes.
			    foreach(ComponentGraphNode node in graph.nodes)
				node.tag = false;
		    }
	    }

	  //now submit current mesh ghraph data, it should be the last phrase of data in the file.
	  sw.WriteLine("# " + meshfile + " " + classname);
	  foreach(ComponentGraphNode node in componentGraph.nodes)
	  {
		  ComponentGraphNode cpnode = node;
		  sw.Write("n ");  //node

		  sw.Write(cpnode.meshfile + " " + cpnode.name + " ");

		  sw.Write(cpnode.index + " " + cpnode.pos.x + " " + cpnode.pos.y + " " + cpnode.pos.z + " " + cpnode.scale.x + " " + cpnode.scale.y + " " + cpnode.scale.z + "\n");
	  }

	  foreach(ComponentGraphEdge edge in componentGraph.edges)
	  {
		  ComponentGraphEdge cpedge = edge;
		  sw.Write("e ");  //edge
		  sw.Write(cpedge.start.index + " " + cpedge.end.index + " " + cpedge.type.ToString() + " " + cpedge.directional.ToString() + "\n");
	  }

          // Closing flushes the buffered text; until then the file on disk may be incomplete.
          sw.Close();
          Program.OutputText("saved mesh component graph to " + filename, true);
        }

	/// <summary>
	/// Writes contacts.txt as blocks of '# meshfile count', each followed by count lines 'px py pz
	/// a b', where a and b are the index values of the nodes owning the contact's first two
	/// components. Does nothing when currgraph or its contact list is null.
	/// </summary>
	public void SaveCurrGraphContacts()
        { 
          if(currgraph == null || currgraph.contacts == null)
          {
          Program.OutputText("not saving contacts ...", true);
          return;
          }
          
          string filename = ".\\data\\contacts.txt";

	  StreamWriter sw = new StreamWriter(filename);
	  
	  string meshfile = currgraph.meshfile;
	    
	//submit existing spatial graphs data in file since for a new contact file the file woulde be replaced with the last one otherwise.
	    if(spatialgraphs!=null)            
	    {
		    foreach(ComponentGraph g in spatialgraphs)
		    {
			    // Graphs without a contact list get no block at all, and currgraph is skipped here
			    // because its block is written last.
			    if(g == currgraph || g.contacts == null) //skip current mesh model
			    continue;

			    // LoadContacts reads exactly this many following lines as contacts, so the count
			    // must equal the number of lines written after it.
			    sw.WriteLine("# " + g.meshfile + " " + g.contacts.Count);
			    foreach(Contact ctct in g.contacts)
			    {
				    Contact cpct = ctct;
				    sw.Write(cpct.pos.x + " " + cpct.pos.y + " " + cpct.pos.z + " ");
				    sw.Write(cpct.conntectingComponents[0].node.index + " ");
				    sw.WriteLine(cpct.conntectingComponents[1].node.index);
			    }
		    }
	    }

	  //now submit current mesh ghraph data, it should be the last phrase of data in the file.
	  sw.WriteLine("# " + meshfile + " " + currgraph.contacts.Count);
	  foreach(Contact ctct in currgraph.contacts)
	  {
		    Contact cpct = ctct;
		    sw.Write(cpct.pos.x + " " + cpct.pos.y + " " + cpct.pos.z + " ");
		    sw.Write(cpct.conntectingComponents[0].node.index + " "); 
		    sw.WriteLine(cpct.conntectingComponents[1].node.index);
	  }

          sw.Close();
          Program.OutputText("saved contacts to " + filename, true);
        }

	/// <summary>
	/// Reads contacts.txt back into the graphs in spatialgraphs. It needs LoadSpatialGraphs to have
	/// run, since graphlookupmap[tks[1]] throws for a mesh path it does not hold, and each contact
	/// uses the meshComponent set there. Returns quietly when the file is absent.
	/// </summary>
	public void LoadContacts()
	{
  	  string filename = ".\\data\\contacts.txt";
	  if(!File.Exists(filename)) return;
          char[] separator = {' ', '\t'};


          string line = "";
          StreamReader reader = new StreamReader(filename);
          while(reader.Peek() > -1)
          {
              line = reader.ReadLine();
	      string[] tks = line.Split(separator);
              // Only header lines are handled at this level; the contact lines are read inside the
              // '#' case, so any other line is ignored.
              switch(tks[0].ToLower())
              {
                  case "#":   //contacts set for a mesh
		      ComponentGraph g = spatialgraphs[graphlookupmap[tks[1]]];
	              int tmpcontnum = int.Parse(tks[2]);

		      for(int i=0; i<tmpcontnum; i++)
		      {
			  line = reader.ReadLine();
	   		  tks = line.Split(separator);
			  double px = double.Parse(tks[0]);
			  double py = double.Parse(tks[1]);
			  double pz = double.Parse(tks[2]);
			  // The stored node index values are used as positions in g.nodes, so they must match
			  // the order the nodes were loaded in; for example, '0.1 0.5 0 1 3' joins the
			  // components of g.nodes[1] and g.nodes[3] at (0.1, 0.5, 0).
			  int compaidx = int.Parse(tks[3]);
			  int compbidx = int.Parse(tks[4]);

			  Contact c = new Contact(new Vector3d(px,py,pz));
                          c.AddComponent(g.nodes[compaidx].meshComponent);
                          c.AddComponent(g.nodes[compbidx].meshComponent);
                          g.AddContact(c);
		      }
                      break;

              }
          }
          reader.Close();
	}

        /// <summary>
        /// Rebuilds spatialgraphs and both lookup maps from spatialGraphs.txt, replacing their
        /// earlier contents; when the file is absent it returns before resetting them, leaving the
        /// previous state in place.
        /// </summary>
        public static void LoadSpatialGraphs()
        {
            string filename = ".\\data\\spatialGraphs.txt";
	    if(!File.Exists(filename)) return;

            char[] separator = {' ', '\t'};


            string line = "";
            spatialgraphs = new List<ComponentGraph>();

	    graphlookupmap = new Dictionary<string, int>();
	    graphnodelookupmap = new Dictionary<string, ComponentGraphNode>();

            StreamReader reader = new StreamReader(filename);
            ComponentGraph graph = null;
	    int idx = 0;
            while(reader.Peek() > -1)
            {
                line = reader.ReadLine();
		int nodeidx = 0;
                string[] tokens = line.Split(separator);
                switch(tokens[0].ToLower())
                {
                    case "#":   //path to exported meshgraph files.
			// idx advances once per header, and graphs are appended to spatialgraphs in the same
			// order, so the value stored here is the graph's position in that list. A header line
			// also finishes the previous graph, which is why the last graph needs the extra step
			// after the loop.
			graphlookupmap.Add(tokens[1], idx++);
                        if(graph != null)
                        {
                            graph.BuildAdjacency();
                            spatialgraphs.Add(graph);
                        }
                        
                        graph = new ComponentGraph();
                        graph.meshfile = tokens[1];
                        // Keeps the part after the last backslash, so .\data\components\chair.obj
                        // gives chair.obj; with no backslash, pos is -1 and the whole path is
                        // kept.
                        int pos = graph.meshfile.LastIndexOf('\\');
                        graph.objfilename = graph.meshfile.Substring(pos+1,graph.meshfile.Length-pos-1);
                        // The class name is optional; a header without it leaves classname unset.
                        if(tokens.Length > 2)
                            graph.classname = tokens[2];
			nodeidx = 0;
                        break;
                    case "n":
                        ComponentGraphNode node = new ComponentGraphNode(nodeidx++);
                        node.meshfile = tokens[1];
                        graphnodelookupmap.Add(node.meshfile, node);
                        node.name = tokens[2];
                        node.index = int.Parse(tokens[3]);
                    
                        node.colorIndex = DEFAULTCOLORINDEX;
                        node.pos = new Vector3d(double.Parse(tokens[4]),double.Parse(tokens[5]),double.Parse(tokens[6]));
                        node.scale = new Vector3d(double.Parse(tokens[7]),double.Parse(tokens[8]),double.Parse(tokens[9]));
                        graph.nodes.Add(node);
                        break;
                    case "e":
                        // Edge endpoints are taken as positions in graph.nodes, so each edge line
                        // must come after the node lines of its graph.
                        int startIndex = int.Parse(tokens[1]);
                        int endIndex = int.Parse(tokens[2]);
                        bool dir = bool.Parse(tokens[4]);
                        ComponentGraphEdge edge = new ComponentGraphEdge(graph.nodes[startIndex],
                                                                         graph.nodes[endIndex],
                                                                         dir);
                        // Type names not listed here leave the type as the ComponentGraphEdge
                        // constructor set it.
                        switch(tokens[3])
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

			// Skips an edge the list already contains, as judged by ComponentGraphEdge's equality.
			if(!graph.edges.Contains(edge)) graph.edges.Add(edge);

                        break;
                }
            }

	    // Finishes the last graph, which no following header closes.
	    if(graph != null)
	    {
		    graph.BuildAdjacency();
		    spatialgraphs.Add(graph);
	    }

            // Within each graph, host links are set and getSymmetry is called on every node before
            // the symmetry edges are removed and the node indices are reassigned.
            int cntr = 0;
            foreach(ComponentGraph gi in spatialgraphs)
            {
                ComponentGraph cpgraph = gi;
                cpgraph.graphIndex = cntr++;
                foreach(ComponentGraphNode nodej in cpgraph.nodes)
                {
                    ComponentGraphNode cpnode = nodej;  
                    cpnode.hostgraph = cpgraph;
                    cpnode.getSymmetry();
                }
                cpgraph.RemoveSymmetryEdges();
                cpgraph.SetNodeIndex();
            }

            // Self copies are made in a separate pass, after every graph has its index and
            // symmetry set up.
            foreach(ComponentGraph gi in spatialgraphs)
            {
                ComponentGraph cpgraph = gi;
                cpgraph.MakeSelfCopy();
            }

            reader.Close();

            // Loads each node's own mesh file, moves it by the node's stored position (the stored
            // scale is not applied here), and links the resulting MeshComponent and the node to
            // each other. A missing mesh file makes the StreamReader throw.
            foreach(ComponentGraph oneoftheg in spatialgraphs)
            {
                oneoftheg.meshComponents = new List<MeshComponent>();
                foreach(ComponentGraphNode nd in oneoftheg.nodes)
                {
                    ComponentGraphNode spnode = nd;
                    StreamReader sreader = new StreamReader(spnode.meshfile);
                    Mesh m = new Mesh(sreader,false);
                    sreader.Close();
                    
                    Matrix4d mtr = Matrix4d.TranslationMatrix(spnode.pos);
                    m.Transform(mtr);
                    m.UpdateVertexPos();
                    spnode.meshComponent = new MeshComponent(m);
                    spnode.meshComponent.node = spnode;
                    spnode.meshComponent.name = spnode.name;
                    oneoftheg.meshComponents.Add(spnode.meshComponent);
                }
            }
        }

        /// <summary>
        /// Takes the mesh's minimum corner as the grid's bottom and always passes axis 1, so the
        /// grid lies in the plane y = bottomPoint.y. With no current record it leaves the grid
        /// unchanged.
        /// </summary>
        private void AdjustGridOrientation()
        {
            if (meshRecord == null) return;
            Vector3d mnpt = bottomPoint = meshRecord.Mesh.MinCoord();
            Vector3d mxpt = meshRecord.Mesh.MaxCoord();
            Vector3d dif = mxpt - mnpt;
            int wa = 1;
            SetGridOrientation(wa);
        }

        /// <summary>
        /// Sets three corners of the grid square at the bottom coordinate of the vertical axis,
        /// with grid_p0 to grid_p1 as one edge and grid_p0 to grid_p2 as the other. For axis 1 with
        /// a bottom y of -0.8, the corners are (-2, -0.8, 2), (2, -0.8, 2) and (-2, -0.8, -2). Any
        /// other axis value keeps the old corners but still stores the axis.
        /// </summary>
        void SetGridOrientation(int whichAxis)
        {
            //which axis is vertical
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
        
        /// <summary>
        /// Makes rec the current mesh, appends it to meshes, and rebuilds the grid for it before
        /// Refresh repaints the control.
        /// </summary>
        public void SetModel(MeshRecord rec)
        {
            meshRecord = rec;
            meshes.Add(rec);
            AdjustGridOrientation();
            this.Refresh();
        }

        /// <summary>
        /// Draws 17 parallel lines in each direction; with 16 segments over a side of 4, the
        /// spacing is 0.25. For axis 1, the first pass moves the p0-p1 edge from z = 2 down to z =
        /// -2, and the second moves the p0-p2 edge from x = -2 to x = 2. A gridAxis other than 0, 1
        /// or 2 emits no vertices. The control's GL context must be current when this runs.
        /// </summary>
        void DrawGroundGrid()
        {
            int nSegements = 16;
            double unit = gridWidth * 2.0 / nSegements;
            double unit2 = unit;
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glColor3ub(192, 192, 192);
            Gl.glLineWidth((float)1);

                Gl.glBegin(Gl.GL_LINES);
                for (int i = 0; i <= nSegements; i++)
                {
                    switch (gridAxis)
                    {
                        case 0:
                            Gl.glVertex3d(grid_p0.x, grid_p0.y, grid_p0.z - unit2 * i);
                            Gl.glVertex3d(grid_p1.x, grid_p1.y, grid_p1.z - unit2 * i);
                            break;
                        case 1:
                            Gl.glVertex3d(grid_p0.x, grid_p0.y, grid_p0.z - unit2 * i);
                            Gl.glVertex3d(grid_p1.x, grid_p1.y, grid_p1.z - unit2 * i);
                            break;
                        case 2:
                            Gl.glVertex3d(grid_p0.x, grid_p0.y - unit2 * i, grid_p0.z);
                            Gl.glVertex3d(grid_p1.x, grid_p1.y - unit2 * i, grid_p1.z);
                            break;
                    }

                }
                Gl.glEnd();

                Gl.glBegin(Gl.GL_LINES);
                for (int i = 0; i <= nSegements; i++)
                {
                    switch (gridAxis)
                    {
                        case 0:
                            Gl.glVertex3d(grid_p0.x, grid_p0.y + unit * i, grid_p0.z);
                            Gl.glVertex3d(grid_p2.x, grid_p2.y + unit * i, grid_p2.z);
                            break;
                        case 1:
                            Gl.glVertex3d(grid_p0.x + unit * i, grid_p0.y, grid_p0.z);
                            Gl.glVertex3d(grid_p2.x + unit * i, grid_p2.y, grid_p2.z);
                            break;
                        case 2:
                            Gl.glVertex3d(grid_p0.x + unit * i, grid_p0.y, grid_p0.z);
                            Gl.glVertex3d(grid_p2.x + unit * i, grid_p2.y, grid_p2.z);
                            break;
                    }
                    
                }
                Gl.glEnd();
                Gl.glLineWidth((float)1);

        }

        public interface IMeshDisplay
        {
            void Display();
            void SetData();
        }

        public delegate void OnPickingHandler(object sender, int index);
    }
}
