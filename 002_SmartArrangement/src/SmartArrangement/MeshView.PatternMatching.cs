/*
 * Drives the part-arrangement experiments behind the mesh view: it loads and simplifies the
 * component graphs of one object class, embeds their spatial part arrangements as 2D points for
 * display, and lets the mouse pick and drag those points. Two robustness tests rerun
 * ExtractPattern on random subsets or randomly split copies of the graphs and compare each result
 * with the full-set result using a symmetric nearest-corner distance. FindPattern colours a new
 * graph by scoring each node against the colours of consistent arrangements from the processed
 * graphs, then enumerating colour choices and keeping the connected one closest to finalPAs.
 * Shared view fields carry state between calls, so GetGraphs or an evaluation run must set
 * currGraphs2Process, and pattern extraction must fill finalPAs, before FindPattern can run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;


using MyGeometry;



using HeuristicLab.Data;


namespace SmartArrangement
{   
    /* computing functions */
    partial class MeshView
    { 
        #region IO
        /// <summary>
        /// Paints one spatial arrangement: every node of its host graph is reset to the default
        /// colour first, then the nodes of the i-th PA in spa.parrs get colour index i, so the
        /// first PA is 0, the second 1, and so on. A null spa leaves all colours as they are.
        /// </summary>
        public void ColorSPA(SPA spa)
        {
            if (spa == null) return;
            foreach (ComponentGraphNode node in spa.hostgraph.nodes)
            {
                ComponentGraphNode tempnode = node as ComponentGraphNode;
                AssignColor2Node(tempnode, DEFAULTCOLORINDEX);
            }

            int i = 0;
            foreach (PA parr in spa.parrs)
            {
                foreach (ComponentGraphNode node in parr.nodes)
                {
                    ComponentGraphNode tempnode = node as ComponentGraphNode;
                    AssignColor2Node(tempnode, i);
                }

                i++;
            }
        }


        /// <summary>
        /// Picks the pair whose embedding point is nearest the mouse, in the same 2D units that
        /// EmbedMatrix produces. If the nearest point is more than 200 units away, or the list is
        /// empty so dist stays at double.MaxValue, the selection is cleared to null.
        /// </summary>
        public void SelectPAPair(Vector2d mousepos)
        {
            if (allPAPairs == null) return;
            double dist = double.MaxValue;
            foreach (PArrPair pair in allPAPairs)
            {
                double d = (pair.embeddingPoint - mousepos).Length();
                if (d < dist)
                {
                    currPAPair = pair;
                    dist = d;
                }
            }

            if (dist > 200)
                currPAPair = null;
        }


        /// <summary>
        /// Nearest-node pick on the visual graph, with a 150-unit cutoff. Each time a closer node
        /// is found, currentComponentGraph also switches to that node's host graph, and the cutoff
        /// clears only currSelectedVisNode, so a click far from every node still leaves
        /// currentComponentGraph on the nearest node's graph.
        /// </summary>
        public void SelectVisGraphNode(Vector2d mousepos)
        {
            if (visgraph == null) return;

            double dist = double.MaxValue;
            foreach (VisGraphNode node in visgraph.nodes)
            {
                double d = (node.pos - mousepos).Length();
                if (d < dist)
                {
                    currSelectedVisNode = node;
                    currentComponentGraph = (node as VisGraphNode).gnode.hostgraph;
                    dist = d;
                }
            }

            if (dist > 150)
                currSelectedVisNode = null;
        }
        /// <summary>
        /// Drag step: the new position is the node's oldpos plus the offset of the mouse from
        /// mouseDownPosition, not an increment from the last move. A drag therefore needs
        /// SelectVisGraphNode first, then repeated calls here, then UpdateVisGraphNode.
        /// </summary>
        public void MoveVisGraphNode(Vector2d mousedpos, Vector2d mousepos)
        {
            if (currSelectedVisNode == null) return;
            Vector2d temp = mousepos - mouseDownPosition;            
            currSelectedVisNode.pos = (currSelectedVisNode as VisGraphNode).oldpos + temp;
            
            
        }
        /// <summary>
        /// Commits the dragged position into oldpos, so the next drag starts from where this one
        /// ended. Without it, the next MoveVisGraphNode would measure its offset from the position
        /// before the last drag.
        /// </summary>
        public void UpdateVisGraphNode()
        {
            if (currSelectedVisNode != null)
                (currSelectedVisNode as VisGraphNode).oldpos = (currSelectedVisNode as VisGraphNode).pos;

        }

        /// <summary>
        /// Loads the working set for one class and prepares it for display in a fixed order: cuboid
        /// components, then simplification, then colours, then mesh components, and last the
        /// segment connections.
        /// </summary>
        public void GetGraphs(ClassName classname)
        {
            List<ComponentGraph> graphs = new List<ComponentGraph>();

            // Graphs are matched against the lower-case name of the enum value, so graph.classname
            // has to be stored in lower case.
            string objtype = classname.ToString().ToLower();
            foreach (ComponentGraph temp in spatialgraphs)
            {
                ComponentGraph graph = temp as ComponentGraph;
                if (graph.classname == objtype)
                {                    
                    graphs.Add(graph);
                }
            }

            List<ComponentGraph> final_graphs = new List<ComponentGraph>();
            if (opt.ClassName == ClassName.BIKE)//only use certain ones
            {
                final_graphs.Add(graphs[0]);
                final_graphs.Add(graphs[6]);
                final_graphs.Add(graphs[8]);
                final_graphs.Add(graphs[10]);
                graphs = final_graphs;
            }

            // A positive NumModels2Test keeps only the first that many graphs, dropping from the
            // end; zero or less keeps them all.
            if (opt.NumModels2Test > 0)
                while (graphs.Count > opt.NumModels2Test)
                {
                    graphs.RemoveAt(graphs.Count - 1);
                }

            currGraphs2Process = graphs;
            GetCuboidComponents(graphs);
            SimplifyGraphs(graphs);

            foreach (ComponentGraph g in graphs)
            {
                ComponentGraph graph = g as ComponentGraph;

                AssignColor2Graph(graph);
            }
            
            currentComponentGraph = graphs[0];

            Program.OutputText("get original components ... ", true);
            int segnum = 0;
            foreach (ComponentGraph g in graphs)
            {
                ComponentGraph graph = g as ComponentGraph;
                LoadMeshComponentsforGraph(graph);
                segnum += graph.original_nodes.Count;
            }
            // The view shows the current graph, not the last whole model loaded above.
            meshRecord = null;
            currgraph = currentComponentGraph;

            // Integer division, so the average is truncated; for example 23 original segments over
            // 4 graphs prints 5.
            segnum /= graphs.Count;
            Program.OutputText("average segment count = " + segnum, true);

            
            LoadComponentGroupInfo();//load segment connections

            OutputAvgNodeCount();
            Program.OutputText("done ... ", true);

        }
        #endregion

        #region IO Test 
        /// <summary>
        /// Robustness test by subsampling. ExtractPattern first runs on every graph to get a
        /// reference arrangement, then 20 trials each rerun it on a random half and record how far
        /// the mean consistent arrangement moves from the reference. The errors are appended to a
        /// text file under .\res, and the class's graphs become the current set again at the end.
        /// </summary>
        public void EvaluateRobustness2Segmentation_RandomSelection(ClassName classname, int kclusters, int kconfig)
        {
            //initialize graphs
            List<ComponentGraph> graphs = new List<ComponentGraph>();

            string objtype = classname.ToString().ToLower();
            foreach (ComponentGraph temp in spatialgraphs)
            {
                ComponentGraph graph = temp as ComponentGraph;
                if (graph.classname == objtype)
                {
                    graphs.Add(graph);
                }
            }

            List<ComponentGraph> final_graphs = new List<ComponentGraph>();
            if (opt.NumModels2Test > 0)
                while (graphs.Count > opt.NumModels2Test)
                {
                    graphs.RemoveAt(graphs.Count - 1);
                }



            // Same preparation order as in GetGraphs, with colours reset both before and after
            // simplification so that no pattern colours carry into ExtractPattern.
            GetCuboidComponents(graphs);
            ResetAllNodeColors(graphs);

            SimplifyGraphs(graphs);

            ResetAllNodeColors(graphs);
            LoadOriginalMeshComponents(graphs);
            LoadComponentGroupInfo();//load segment connections      
            ExtractPattern(graphs);

            // ExtractPattern overwrites finalConsistentArrangements and meanConsistentArrangement
            // on every call, so the full-set result is held in locals before the trials replace
            // it.
            List<PA> originalfinalConsistentArrangements = finalConsistentArrangements;
            List<PolyProxy> originalmeanConsistentArrangement = meanConsistentArrangement;
            meanConsistentArrangementList = new List<List<PolyProxy>>();
            consistentErrors = new List<double>();

            #region random selection test
            List<double> errors = new List<double>();

            int testcount = 20;
            for (int testcrt = 0; testcrt < testcount; testcrt++)
            {
                int graphcount = graphs.Count;
                int[] indiceArr = new int[graphcount];
                for (int i = 0; i < graphcount; i++)
                    indiceArr[i] = i;
                // Picks graphcount / 2 distinct indices, truncated; with 9 graphs each trial uses
                // 4.
                int[] ri = HelperFunction.ReservoirSampling(indiceArr, graphcount / 2);
                List<ComponentGraph> graphsSelected = new List<ComponentGraph>();

                foreach (int i in ri)
                {
                    graphsSelected.Add(graphs[i] as ComponentGraph);
                }
                ExtractPattern(graphsSelected);

                //compute difference, 
                List<PolyProxy> subsample = meanConsistentArrangement;
                meanConsistentArrangementList.Add(subsample);                
                // The code reads meanConsistentArrangement after each ExtractPattern call as that
                // trial's result. Every subsample is compared against the same full-set reference,
                // not against the previous trial.
                double error = ComputeMatchingError(originalmeanConsistentArrangement, subsample);
                consistentErrors.Add(error);

                Program.OutputText("#  --------------------------------   iteration " + testcrt + ":  error = " + error + "----------------------------", true);
                errors.Add(error);
            }

            string filename = ".\\res\\" + opt.ClassName + "_random_select.txt";
            // Opened in append mode, so repeated runs add lines to the same file instead of
            // replacing it.
            StreamWriter sw = new StreamWriter(filename, true);
            foreach (double error in errors)
            {
                double temp = (double)error;
                sw.WriteLine(temp.ToString());
            }
            sw.Close();

            Program.OutputText("writed to file " + filename, true);
            #endregion

            //restore
            if (opt.VisualizeEmbeddingOnly == false)
                currentComponentGraph = graphs[0];
            currGraphs2Process = graphs;




        }


        /// <summary>
        /// Symmetric mean nearest-point distance between the bounding-box corner points of two PAs.
        /// Each point of src adds its distance to the closest point of tar, and the total is
        /// averaged over src; the same is then done from tar to src, and the result is the mean of
        /// the two averages. Example: src holds the single point (0,0,0) and tar holds (1,0,0) and
        /// (3,0,0); forward gives 1, backward gives (1 + 3) / 2 = 2, so the result is 1.5. The cost
        /// grows with the product of the two point counts.
        /// </summary>
        public double ComputeMatchingError(PA src, PA tar)
        {
            List<MyGeometry.Vector3d> points1 = new List<MyGeometry.Vector3d>();
            List<MyGeometry.Vector3d> points2 = new List<MyGeometry.Vector3d>();

            foreach (ComponentGraphNode node in src.nodes)
            {
                foreach (Point3 p in node.boundingBox.points3)
                {
                    Point3 temp = p;
                    points1.Add(temp.pos);
                }
            }

            foreach (ComponentGraphNode node in tar.nodes)
            {
                foreach (Point3 p in node.boundingBox.points3)
                {
                    Point3 temp = p;
                    points2.Add(temp.pos);
                }
            }

            //forward sum

            double totalerror1 = 0;
            foreach (MyGeometry.Vector3d p1 in points1)
            {
                MyGeometry.Vector3d pos1 = p1;
                double mindist = double.MaxValue;
                foreach (MyGeometry.Vector3d p2 in points2)
                {
                    MyGeometry.Vector3d pos2 = p2;
                    double length = (pos2 - pos1).Length();
                    if (length < mindist)
                    {
                        mindist = length;
                    }
                }
                totalerror1 += mindist;
            }
            // With no points on one side the division is by zero, and with no points on the other
            // side every mindist stays at double.MaxValue, so both sets need corner points for a
            // finite result.
            totalerror1 /= points1.Count;
            double totalerror2 = 0;

            foreach (MyGeometry.Vector3d p2 in points2)
            {
                MyGeometry.Vector3d pos2 = p2;
                double mindist = double.MaxValue;
                foreach (MyGeometry.Vector3d p1 in points1)
                {
                    MyGeometry.Vector3d pos1 = p1;
                    double length = (pos2 - pos1).Length();
                    if (length < mindist)
                    {
                        mindist = length;
                    }
                }
                totalerror2 += mindist;
            }
            totalerror2 /= points2.Count ;

            return (totalerror1 + totalerror2) / 2;

        }

        

        /// <summary>
        /// Same two-way nearest-point measure as the PA overload, but it reads the corner points
        /// straight from lists of boxes. The robustness tests use it to compare mean consistent
        /// arrangements.
        /// </summary>
        public double ComputeMatchingError(List<PolyProxy> src, List<PolyProxy> tar)
        {
            List<MyGeometry.Vector3d> points1 = new List<MyGeometry.Vector3d>();
            List<MyGeometry.Vector3d> points2 = new List<MyGeometry.Vector3d>();

            foreach (PolyProxy pp in src)
            {
                foreach (Point3 p in pp.points3)
                {
                    Point3 temp = p;
                    points1.Add(temp.pos);
                }
            }

            foreach (PolyProxy pp in tar)
            {
                foreach (Point3 p in pp.points3)
                {
                    Point3 temp = p;
                    points2.Add(temp.pos);
                }
            }

            //forward sum

            double totalerror1 = 0;
            foreach (MyGeometry.Vector3d p1 in points1)
            {
                MyGeometry.Vector3d pos1 = p1;
                double mindist = double.MaxValue;
                foreach (MyGeometry.Vector3d p2 in points2)
                {
                    MyGeometry.Vector3d pos2 = p2;
                    double length = (pos2 - pos1).Length();
                    if (length < mindist)
                    {
                        mindist = length;
                    }
                }
                totalerror1 += mindist;
            }
            totalerror1 /= points1.Count;
            double totalerror2 = 0;

            foreach (MyGeometry.Vector3d p2 in points2)
            {
                MyGeometry.Vector3d pos2 = p2;
                double mindist = double.MaxValue;
                foreach (MyGeometry.Vector3d p1 in points1)
                {
                    MyGeometry.Vector3d pos1 = p1;
                    double length = (pos2 - pos1).Length();
                    if (length < mindist)
                    {
                        mindist = length;
                    }
                }
                totalerror2 += mindist;
            }
            totalerror2 /= points2.Count;

            return (totalerror1 + totalerror2) / 2;

        }





        /// <summary>
        /// Robustness test by over-segmentation. After the reference pattern is found on the whole
        /// set, each of 10 trials clones the graphs, splits one random node in most of the clones
        /// and reruns ExtractPattern, then records the distance of the new mean arrangement from
        /// the reference.
        /// </summary>
        public void EvaluateRobustness2Segmentation_RandomSplit(ClassName classname, int kclusters, int kconfig)
        {
            //initialize graphs
            List<ComponentGraph> graphs = new List<ComponentGraph>();
            string objtype = classname.ToString().ToLower();
            foreach (ComponentGraph temp in spatialgraphs)
            {
                ComponentGraph graph = temp as ComponentGraph;
                if (graph.classname == objtype)
                {
                    graphs.Add(graph);
                }
            }

            List<ComponentGraph> final_graphs = new List<ComponentGraph>();
            if (opt.NumModels2Test > 0)
                while (graphs.Count > opt.NumModels2Test)
                {
                    graphs.RemoveAt(graphs.Count - 1);
                }



            GetCuboidComponents(graphs);
            ResetAllNodeColors(graphs);

            SimplifyGraphs(graphs);
 
            ResetAllNodeColors(graphs);
            LoadOriginalMeshComponents(graphs);
            LoadComponentGroupInfo();//load segment connections      
            ExtractPattern(graphs);
            List<PA> originalfinalConsistentArrangements = finalConsistentArrangements;
            List<PolyProxy> originalmeanConsistentArrangement = meanConsistentArrangement;
            meanConsistentArrangementList = new List<List<PolyProxy>>();
            consistentErrors = new List<double>();

            #region random split test
            List<double> errors = new List<double>();

            int testcount = 10;
            for (int testcrt = 0; testcrt < testcount; testcrt++)
            {
                //make subsample

                List<ComponentGraph> graphsSelected = new List<ComponentGraph>();

                // Splits are applied to the cloned graph objects, not to the ones in graphs, and
                // adjacency is rebuilt on each clone before any node is split.
                foreach (ComponentGraph g in graphs)
                {
                    ComponentGraph graph = g as ComponentGraph;
                    graphsSelected.Add(graph.Clone() as ComponentGraph);
                }

                foreach (ComponentGraph g in graphsSelected)
                {
                    ComponentGraph graph = g as ComponentGraph;
                    graph.BuildAdjacency();
                }




                // SplitGraph reads node.adjnodes, which is why BuildAdjacency runs on every clone
                // first.
                RandomSplitGraphs(graphsSelected);
                ExtractPattern(graphsSelected);

                //compute difference, 
                List<PolyProxy> subsample = meanConsistentArrangement;
                meanConsistentArrangementList.Add(subsample);                
                double error = ComputeMatchingError(originalmeanConsistentArrangement, subsample);
                consistentErrors.Add(error);

                Program.OutputText("#  --------------------------------   iteration " + testcrt + ":  error = " + error + "----------------------------", true);
                errors.Add(error);
            }

            // Unlike the random-selection file, this name uses the lower-case class name, and the
            // file is also opened for appending.
            string filename = ".\\res\\" + opt.ClassName.ToString().ToLower() + "_random_split.txt";
            StreamWriter sw = new StreamWriter(filename, true);
            foreach (double error in errors)
            {
                double temp = (double)error;
                sw.WriteLine(temp.ToString());
            }
            sw.Close();

            Program.OutputText("writed to file " + filename, true);
            #endregion
            
            //restore
            if(opt.VisualizeEmbeddingOnly == false)
                currentComponentGraph = graphs[0];
            currGraphs2Process = graphs;


            
            
        }

        /// <summary>
        /// Chooses (int)(graphcount * 0.7) distinct graphs, truncated, so 10 graphs give 7 and 3
        /// give 2. In each chosen graph it splits one node picked uniformly at random, so a graph
        /// is split at most once per call.
        /// </summary>
        public void RandomSplitGraphs(List<ComponentGraph> graphs)
        {
            int graphcount = graphs.Count;
            int[] indiceArr = new int[graphcount];
            for (int i = 0; i < graphcount; i++)
                indiceArr[i] = i;
            int[] ri = HelperFunction.ReservoirSampling(indiceArr, (int)(graphcount * 0.7));
            // A new Random is created on each call, so the split nodes differ between runs; they
            // cannot be reproduced from a seed.
            Random rand = new Random();

            foreach (int i in ri)
            {
                ComponentGraph graph = graphs[i];
                int nodecount = graph.nodes.Count;
                int nodeindex  = rand.Next(nodecount);
                SplitGraph(graph, graph.nodes[nodeindex] as ComponentGraphNode);
            }        
        
        }

        

        /// <summary>
        /// Replaces node by two half-boxes cut across its longest direction, then reconnects the
        /// node's old neighbours to whichever half they lie beside. Both halves share the
        /// original's kids and mesh component and keep it as referencenode, and they start in the
        /// default colour.
        /// </summary>
        public void SplitGraph(ComponentGraph g, ComponentGraphNode node)
        {
            // The neighbour list and the box are read from the node before RemoveNode takes it out
            // of g.
            List<ComponentGraphNode> adjnodes = node.adjnodes;
            PolyProxy bb = node.boundingBox;
            
            Vector3d longestdir = bb.GetLongestDirection();
            Vector3d bbcenter = bb.center.pos;
            
            List<PolyProxy> newbbs = bb.Split(longestdir);

            ComponentGraphNode newnode1 = new ComponentGraphNode(0);
            newnode1.boundingBox = newbbs[0];

            ComponentGraphNode newnode2 = new ComponentGraphNode(0);
            newnode2.boundingBox = newbbs[1];

            newnode1.issplitted = newnode2.issplitted = true;
            newnode1.kids = node.kids;
            newnode2.kids = node.kids;
            newnode1.cuboidMeshComponent = node.cuboidMeshComponent;
            newnode2.cuboidMeshComponent = node.cuboidMeshComponent;
            newnode1.hostgraph = newnode2.hostgraph = g;
            
            newnode1.colorIndex = newnode2.colorIndex = MeshView.DEFAULTCOLORINDEX;
            newnode1.referencenode = newnode2.referencenode = node;

            //check split bb distance
            if ((newbbs[0].center.pos - bbcenter).Dot(longestdir) > 0)// use dot 
            {
                ComponentGraphNode temp = newnode1;
                newnode1 = newnode2;
                newnode2 = temp;
            }


            RemoveNode(node, g);
            int adjnodecount = adjnodes.Count;

            //adjnode to new nodes
            for (int i = 0; i < adjnodecount; i++)
            {
                ComponentGraphNode adjnode = adjnodes[i];
                PolyProxy newbb = adjnode.boundingBox;
                // The side of a neighbour is set by its first corner. Any corner on the opposite
                // side sets belongside to 0. Example: corner dot values -2 and -1 keep -1, so the
                // neighbour joins only newnode1; -1 and 3 give a negative product, so it joins
                // both halves. If the first corner lies exactly on the plane, belongside starts at
                // 0 and stays 0, since a product with 0 is never negative.
                int belongside = Math.Sign((newbb.points3[0].pos - bbcenter).Dot(longestdir));
                foreach(Point3 p in newbb.points3)
                {
                    int side = Math.Sign((p.pos - bbcenter).Dot(longestdir));
                    if (side * belongside < 0)
                    {
                        belongside = 0;
                        break;
                    }
                }
                // A neighbour that spans the cut touches both halves, so it gets one edge to each
                // half.
                if (belongside == 0)
                {
                    adjnode.AddAdjNode(newnode1);
                    adjnode.AddAdjNode(newnode2);
                    newnode1.AddAdjNode(adjnode);
                    newnode2.AddAdjNode(adjnode);
                    ComponentGraphEdge edge1 = new ComponentGraphEdge(newnode1, adjnode, false);
                    ComponentGraphEdge edge2 = new ComponentGraphEdge(newnode2, adjnode, false);
                    adjnode.edges.Add(edge1);
                    adjnode.edges.Add(edge2);
                    newnode1.edges.Add(edge1);
                    newnode2.edges.Add(edge2);
                    g.edges.Add(edge1);
                    g.edges.Add(edge2);
                }
                else if (belongside == -1)
                {
                    newnode1.AddAdjNode(adjnode);
                    adjnode.AddAdjNode(newnode1);
                    ComponentGraphEdge edge = new ComponentGraphEdge(newnode1, adjnode, false);
                    adjnode.edges.Add(edge);
                    newnode1.edges.Add(edge);
                    g.edges.Add(edge);
                }
                else
                {
                    newnode2.AddAdjNode(adjnode);
                    adjnode.AddAdjNode(newnode2);
                    ComponentGraphEdge edge = new ComponentGraphEdge(newnode2, adjnode, false);
                    adjnode.edges.Add(edge);
                    newnode2.edges.Add(edge);
                    g.edges.Add(edge);
                }
            }
            // The cut edge joins the halves so the graph stays connected, and each half is added
            // to the other's adjnodes.
            ComponentGraphEdge cutEdge = new ComponentGraphEdge(newnode1, newnode2, false);
            newnode1.edges.Add(cutEdge);
            newnode2.edges.Add(cutEdge);
            newnode1.AddAdjNode(newnode2);
            newnode2.AddAdjNode(newnode1);
            g.edges.Add(cutEdge);
            g.nodes.Add(newnode1);
            g.nodes.Add(newnode2);
        }

        #endregion

        /// <summary>
        /// Puts every node of the given graphs back to the default colour through AssignColor2Node.
        /// </summary>
        public void ResetAllNodeColors(List<ComponentGraph> graphs)
        {
            foreach (ComponentGraph g in graphs)
            {
                foreach (ComponentGraphNode n in g.nodes)
                {
                    AssignColor2Node(n, DEFAULTCOLORINDEX);
                }
  
            }
        }

        /// <summary>
        /// Prints the mean node count of the current working set as a double, unlike the truncated
        /// segment average in GetGraphs; it does nothing before a working set exists.
        /// </summary>
        public void OutputAvgNodeCount()
        {
            if (currGraphs2Process == null) return;

            double avgnodecount = 0;
            foreach (ComponentGraph g in currGraphs2Process)
            {
                avgnodecount += g.nodes.Count;
            }

            avgnodecount /= currGraphs2Process.Count;
            
            Program.OutputText("# of ndoes at average: " + avgnodecount, true);
        }

        /* --- functions to deal with pattern matching and graph embedding */
        public void EmbedGraphs(List<ComponentGraph> graphs)
        {
            

            #region collect spas
            // First ensures every graph has its part arrangements, since the spatial arrangements
            // gathered in the next loop are built on them.
            int c = 0;
            foreach (ComponentGraph g in graphs)
            {
                ComponentGraph graph = g as ComponentGraph;
                if (graph.allPAs == null)
                    graph.GetAllPartArrangements();
            }

            List<SPA> spas = new List<SPA>();
            c = 0;
            foreach (ComponentGraph g in graphs)
            {
                ComponentGraph graph = g as ComponentGraph;
                if (graph.allSPAs == null)
                    graph.GetAllSpatialPartArrangements();
                spas.AddRange(graph.allSPAs);
                foreach (SPA spa in graph.allSPAs)
                {
                    // SPA indices are numbered across all graphs in the order they were collected,
                    // so spa.index equals the SPA's position in spas. This is what lets the
                    // distance matrix and embeddingPoints be indexed by it.
                    spa.index = c++;
                }
            }   

            #endregion

            #region embedding

            foreach (SPA spa in spas)
            {
                spa.ObtainD2Descriptor();
            }



            // c x c distance matrix filled once per unordered pair and mirrored; the diagonal
            // stays zero.
            double[,] matSPADist = new double[c, c];

            //fill in pair distance
            for (int i = 0; i < c - 1; i++)
            {
                for (int j = i + 1; j < c; j++)
                {
                    double dist = ComputeDistance(spas[i].idescriptor,
                        spas[j].idescriptor);

                    matSPADist[i, j] = matSPADist[j, i] = dist;
                }
            }


            this.EmbedMatrix(matSPADist);
            for (int i = 0; i < c; i++)
            {
                // EmbedMatrix rebuilds embeddingPoints with one entry per matrix row, in row
                // order, so point i belongs to spas[i].
                spas[i].embeddingPoint = embeddingPoints[i];
            }

            #endregion

        }
        /// <summary>
        /// Runs Kruskal-Shepard multidimensional scaling from HeuristicLab on the matrix, and only
        /// the first two output columns are used. The points are shifted so their minimum x and y
        /// are 0, scaled by 2 * viswindowsize / (maxx + maxy), and then offset by (20, 20) into
        /// window coordinates. Example: with maxx 4, maxy 6 and viswindowsize 500 the scale is 100,
        /// so the shifted point (4, 0) lands at (420, 20).
        /// </summary>
        public void EmbedMatrix(double[,] simMat)
        {
            
            HeuristicLab.Data.DoubleMatrix embeddingpoints = HeuristicLab.Analysis.MultidimensionalScaling.KruskalShepard(new HeuristicLab.Data.DoubleMatrix(simMat));

            double minx = double.MaxValue;
            double miny = double.MaxValue;
            for (int i = 0; i < embeddingpoints.Rows; i++)
            {
                if (minx > embeddingpoints[i, 0])
                    minx = embeddingpoints[i, 0];
                if (miny > embeddingpoints[i, 1])
                    miny = embeddingpoints[i, 1];
            }

            for (int i = 0; i < embeddingpoints.Rows; i++)
            {
                embeddingpoints[i, 0] = embeddingpoints[i, 0] - minx;
                embeddingpoints[i, 1] = embeddingpoints[i, 1] - miny;
            }




            double maxx = double.MinValue;
            double maxy = double.MinValue;
            for (int i = 0; i < embeddingpoints.Rows; i++)
            {
                if (maxx < embeddingpoints[i, 0])
                    maxx = embeddingpoints[i, 0];
                if (maxy < embeddingpoints[i, 1])
                    maxy = embeddingpoints[i, 1];
            }


            embeddingPoints = new List<Vector2d>();

            double scalefactor = viswindowsize / (maxx + maxy) * 2;
            for (int i = 0; i < embeddingpoints.Rows; i++)
            {
                Vector2d temp = new Vector2d(embeddingpoints[i, 0], embeddingpoints[i, 1]) * scalefactor + new Vector2d(20, 20);

                embeddingPoints.Add(temp);
            }
        }

        /// <summary>
        /// Supervised colouring of a new graph from the pattern learned on currGraphs2Process. Each
        /// SPA of the graph is compared with every colour-consistent SPA of the processed graphs,
        /// and the match scores are spread into a node-by-colour likelihood. Each node keeps the
        /// default plus its top three colours, and every combination of choices is tried. It keeps
        /// the coloured, connected backbone with the smallest distance to any of finalPAs and
        /// returns it through GetConsistentColoredPA, or null when none qualifies.
        /// </summary>
        public PA FindPattern(ComponentGraph graph)
        {
            if (currGraphs2Process == null || finalPAs == null)
            {
                Program.OutputText("run the algorithm on some data first ", true);
                return null;
            }
            Program.OutputText("supervised learning -> graph: " + graph.objfilename, true);

            #region preparations
            if (graph.allPAs == null) graph.GetAllPartArrangements();
            if (graph.allSPAs == null) graph.GetAllSpatialPartArrangements();
            
            // An SPA counts as consistent when each of its PAs is coloured in one non-default
            // colour and no PA has the same colour as the PA just before it. Only neighbours in
            // parrs order are compared, so the same colour may appear again on PAs further apart.
            List<SPA> consistentSPAs = new List<SPA>();
            foreach (ComponentGraph temp in currGraphs2Process)
            {
                ComponentGraph g = temp as ComponentGraph;
                foreach (SPA spatemp in g.allSPAs)
                {
                    SPA spa = spatemp as SPA;
                    bool b = true;
                    int precolor = -1;
                    foreach (PA patemp in spa.parrs)
                    {
                        PA pa = patemp as PA;
                        int color = pa.nodes[0].colorIndex;
                        if (color == DEFAULTCOLORINDEX || color == precolor)
                        {
                            b = false;
                            break;
                        }
                        foreach (ComponentGraphNode node in pa.nodes)
                        {
                            if (node.colorIndex != color)
                            {
                                b = false;
                                break;
                            }
                        }
                        if (b == false)
                            break;
                        precolor = color;

                    }

                    if (b == true)
                        consistentSPAs.Add(spa);


                }
            }


            // Indices are reassigned in place so they address rows and columns of the matrices
            // below: graph SPAs are rows, consistent SPAs are columns, and graph nodes are rows of
            // colorlikelyhood. This overwrites the indices that EmbedGraphs gave the processed
            // graphs' SPAs.
            NumberElement(graph.allSPAs);
            NumberElement(consistentSPAs);

            NumberElement(graph.nodes);

            //calculate distances
          

            double[,] matSPADist = new double[graph.allSPAs.Count, consistentSPAs.Count];

            foreach (SPA temp1 in graph.allSPAs)
            {
                SPA spa1 = temp1 as SPA;

                foreach (SPA temp2 in consistentSPAs)
                {
                    SPA spa2 = temp2 as SPA;
                    int[] perm;
                    // The permutation returned by MatchSPAs is not used here; only the distance is
                    // stored.
                    double distance = MatchSPAs(spa1, spa2, true, out perm);

                    matSPADist[spa1.index, spa2.index] = distance;


                }
            }


            //fill in likelyhood matrix                               
            int targetGraphNodeCount = graph.nodes.Count;
            int sourceColorCount = numFinalColors;

            double[,] colorlikelyhood = new double[targetGraphNodeCount, sourceColorCount];



            foreach (SPA temp1 in graph.allSPAs)
            {
                SPA spa1 = temp1 as SPA;

                foreach (SPA temp2 in consistentSPAs)
                {
                    SPA spa2 = temp2 as SPA;
                    double distance = matSPADist[spa1.index, spa2.index];
                    // Each matched pair gives one score, and it is shared evenly among the nodes
                    // of the i-th PA of spa1 under the colour of spa2's i-th PA. Example: a score
                    // of 0.6 on a PA of 3 nodes adds 0.2 to each node's entry for that colour. PAs
                    // are paired by position, so the two SPAs' parrs must line up.
                    double val = GetConvolveScore(distance);

                    int parrcount = spa1.parrs.Count;
                    for (int i = 0; i < parrcount; i++)
                    {
                        PA pa1 = spa1.parrs[i] as PA;
                        int colIndex = spa2.parrs[i].nodes[0].colorIndex;
                        foreach (ComponentGraphNode n1 in pa1.nodes)
                        {
                            colorlikelyhood[n1.index, colIndex] += val / pa1.nodes.Count;

                        }
                    }
                }
            }

            HelperFunction.NormalizeData(colorlikelyhood);


            double[,] colorlikeliood1 = new double[targetGraphNodeCount, sourceColorCount + 1];
            for (int i = 0; i < targetGraphNodeCount; i++)
            {
                for (int j = 0; j < sourceColorCount; j++)
                {
                    colorlikeliood1[i, j + 1] = colorlikelyhood[i, j];
                }
            }

            #endregion

            #region select colors
            //select top three similar segments
            List<int>[] similarColors = new List<int>[targetGraphNodeCount];
            // Choice 0 for each node is always the default colour, meaning the node is left out,
            // followed by up to k colours with positive likelihood. These are taken from the end
            // of the sorted list, which the code treats as the highest likelihoods.
            int k = 3;
            for (int i = 0; i < targetGraphNodeCount; i++)
            {
                similarColors[i] = new List<int>();
                similarColors[i].Add(DEFAULTCOLORINDEX);
                List<IndexValuePair> li = new List<IndexValuePair>();

                for (int j = 0; j < sourceColorCount; j++)
                {
                    double v = colorlikelyhood[i, j];
                    if (v > 0)
                        li.Add(new IndexValuePair(j, v));
                }

                li.Sort();

                int count = Math.Min(li.Count, k);

                for (int j = 0; j < count; j++)
                {
                    similarColors[i].Add(li[li.Count - 1 - j].index);
                }
            }

            #endregion


            #region enumeration
            int[] limits = new int[targetGraphNodeCount];

            for (int i = 0; i < targetGraphNodeCount; i++)
            {
                // limits[i] is the number of choices for node i. Each array in ret2 is read as one
                // choice index per node, and is used below as an index into similarColors.
                limits[i] = similarColors[i].Count;
                if (limits[i] == 0) limits[i] = 1;
            }


            int[] perms = new int[targetGraphNodeCount];
            int crtindex = 0;
            List<int[]> ret2 = new List<int[]>();
            HelperFunction.perms(perms, limits, targetGraphNodeCount, crtindex, ret2);


            // confidenceScore is the same array as matSPADist, so the conversion turns the stored
            // distances into similarities in place, and later readers of matSPADist see
            // similarities.
            double[,] confidenceScore = matSPADist;
            Convert2SimilarityMat(confidenceScore, opt.Sigma2);

            // Despite its name, maxscore tracks the smallest distance found so far, and a
            // candidate replaces the best only when it is strictly closer.
            double maxscore = double.MaxValue;
            PA maxPA = null;
            List<int> bestColors = null;
            

            foreach (int[] perm in ret2)
            {
                perms = (int[])perm;
                // Colours from the previous candidate are cleared first, because colorIndex is
                // written directly onto graph nodes while a candidate is built and scored.
                foreach (ComponentGraphNode n in graph.nodes)
                {
                    ComponentGraphNode node = n as ComponentGraphNode;
                    node.colorIndex = DEFAULTCOLORINDEX;
                }
                //check consistency, if number of connected component is small, prohibit
                List<ComponentGraphNode>[] PAComponets = new List<ComponentGraphNode>[numFinalColors];
                for (int i = 0; i < numFinalColors; i++)
                    PAComponets[i] = new List<ComponentGraphNode>();
                List<ComponentGraphNode> backbone = new List<ComponentGraphNode>();
                List<int> backboneColors = new List<int>();
                for (int i = 0; i < perms.Length; i++)
                {
                    int crtColor = similarColors[i][perms[i]];
                    // A node whose chosen colour is the default is left out of the backbone and of
                    // every colour group.
                    if (similarColors[i].Count == 0 || crtColor == DEFAULTCOLORINDEX) continue;

                    PAComponets[crtColor].Add(graph.nodes[i] as ComponentGraphNode);
                    backbone.Add(graph.nodes[i] as ComponentGraphNode);
                    graph.nodes[i].colorIndex = crtColor;
                    backboneColors.Add(crtColor);
                }

                // A candidate is kept only if every colour's node group and the whole backbone
                // pass IsAConnectedComponent, and the backbone has at least two nodes.
                bool consistent = true;
                foreach (List<ComponentGraphNode> temp in PAComponets)
                {
                    List<ComponentGraphNode> PAComponet = temp;
                    if (ComponentGraph.IsAConnectedComponent(PAComponet) == false)
                    {
                        consistent = false;
                        break;
                    }
                }

                if (consistent == false)
                    continue;
                if (ComponentGraph.IsAConnectedComponent(backbone) == false)
                {
                    continue;
                }
                else if (backbone.Count < 2)
                    continue;

               
                PA tempPA = new PA(graph, backbone);
                double mindist = double.MaxValue;

                foreach (PA temp in finalPAs)
                {
                    double dist = ComputeColoredPADistance(tempPA, temp as PA, confidenceScore, numFinalColors);
                    if (mindist > dist)
                    {
                        mindist = dist;
                    }
                }

                if (mindist < maxscore)
                {
                    maxscore = mindist;
                    // backboneColors is filled in the same order as backbone, so bestColors[j] is
                    // the colour of the j-th backbone node.
                    bestColors = backboneColors;
                    maxPA = tempPA;
                }

            }

            #endregion

            #region result
            if (maxPA != null)
            {
                Program.OutputText("minscore = " + maxscore, true);
                // The loop leaves the last candidate's colours on the graph, so all nodes are
                // reset before the best candidate is painted. bestColors is paired with
                // maxPA.nodes by position, which relies on PA keeping the backbone order.
                foreach (ComponentGraphNode n in graph.nodes)
                {
                    ComponentGraphNode node = n as ComponentGraphNode;
                    node.colorIndex = DEFAULTCOLORINDEX;
                }
                int index = 0;
                foreach (ComponentGraphNode n in maxPA.nodes)
                {
                    ComponentGraphNode node = n as ComponentGraphNode;
                    AssignColor2Node(node, bestColors[index]);
                    index++;
                }
                
                return this.GetConsistentColoredPA(maxPA);

            }
            return null;

            #endregion


        }        

        /// <summary>
        /// Spreads a match score between two PAs down to node pairs in nodelikelyhood, whose rows
        /// are pa1 nodes and columns pa2 nodes. When either side is one node, the score is split
        /// over the other side's nodes by the ratios from ComputeVolumeRatios. Otherwise it picks
        /// the pair of kid SPAs with the smallest positive stored distance and recurses into their
        /// PAs, matched by position, with the score divided evenly. Example: 1.0 over 2 kid PAs
        /// sends 0.5 down each branch.
        /// </summary>
        public void DistributeScore(PA pa1, PA pa2, double val,
                                    double[,] nodelikelyhood, double[,] matSPADist)
        {
            if (pa1.nodes.Count == 1 || pa2.nodes.Count == 1)
            {
                PA pa = pa2;
                int index = pa1.nodes[0].index;
                bool switchrow = false;
                // When both sides are single nodes this branch is taken, so the ratios come from
                // pa1 and the whole score lands on the one cell for the two nodes.
                if (pa2.nodes.Count == 1)//switch
                {
                    pa = pa1;
                    index = pa2.nodes[0].index;
                    switchrow = true;
                }

                double[] totalRatios = ComputeVolumeRatios(pa);
                
                int crtindex = 0;
                foreach (ComponentGraphNode node2 in pa.nodes)
                {
                    double v = val * totalRatios[crtindex++];
                    if (switchrow == false)
                        nodelikelyhood[index, node2.index] += v;
                    else
                        nodelikelyhood[node2.index, index] += v;

                }
            }
            else//compute distance and continue
            {
                double minspadist = double.MaxValue;

                SPA selectedSPA1 = null;
                SPA selectedSPA2 = null;
                foreach (SPA spa1 in pa1.kidSPAs)
                {
                    foreach (SPA spa2 in pa2.kidSPAs)
                    {
                        double spadist = matSPADist[spa1.index, spa2.index];
                        
                        // Zero entries are skipped, so a kid pair whose distance was never filled
                        // in is never chosen. If every pair is zero, nothing is added for this
                        // branch.
                        if (minspadist > spadist && spadist > 0)//unpopulated quries go with the mindist
                        {
                            selectedSPA1 = spa1;
                            selectedSPA2 = spa2;
                            minspadist = spadist;
                        }
                    }
                }

                if (selectedSPA1 != null && selectedSPA2 != null)
                {
                    int kidcount = selectedSPA1.parrs.Count;

                    for (int i = 0; i < kidcount; i++)
                    {
                        DistributeScore(selectedSPA1.parrs[i] as PA,
                                        selectedSPA2.parrs[i] as PA,
                                        val / kidcount, nodelikelyhood, matSPADist);
                    }
                }
            }


        }


        /// <summary>
        /// The colour version of DistributeScore: the score ends in colorlikelyhood rows of pa1
        /// nodes, under colour columns taken from pa2 nodes. It uses the same single-node leaf
        /// test, kid-SPA choice by smallest positive distance and even split of the score in the
        /// recursion.
        /// </summary>
        public void DistributeColorScore(PA pa1, PA pa2, double val,
                                   double[,] colorlikelyhood, double[,] matSPADist, int colIndex)
        {
            if (pa1.nodes.Count == 1 || pa2.nodes.Count == 1) //leaf
            {
                // With one pa1 node, each pa2 node adds its volume share under its own colour.
                // Otherwise every pa1 node gets its share under the colour of pa2's first node.
                if (pa1.nodes.Count == 1)
                {
                    double[] totalRatios = ComputeVolumeRatios(pa2);
                    int crtindex = 0;
                    foreach (ComponentGraphNode node2 in pa2.nodes)
                    {
                        double v = val * totalRatios[crtindex++];                        
                            colorlikelyhood[pa1.nodes[0].index, node2.colorIndex] += v;
                    }
                }
                else
                {
                    double[] totalRatios = ComputeVolumeRatios(pa1);
                    int crtindex = 0;
                    
                    int colIndex2 = pa2.nodes[0].colorIndex;
                    

                    foreach (ComponentGraphNode node1 in pa1.nodes)
                    {
                        double v = val * totalRatios[crtindex++];

                        colorlikelyhood[node1.index, colIndex2] += v;
                            
                    }
                }
            }
            else//compute distance and continue
            {
                double minspadist = double.MaxValue;

                SPA selectedSPA1 = null;
                SPA selectedSPA2 = null;
                foreach (SPA spa1 in pa1.kidSPAs)
                {
                    foreach (SPA spa2 in pa2.kidSPAs)
                    {
                        double spadist = matSPADist[spa1.index, spa2.index];
                        if (minspadist > spadist && spadist > 0)//unpopulated quries go with the mindist
                        {
                            selectedSPA1 = spa1;
                            selectedSPA2 = spa2;
                            minspadist = spadist;
                        }
                    }
                }

                if (selectedSPA1 != null && selectedSPA2 != null)
                {
                    int kidcount = selectedSPA1.parrs.Count;

                    for (int i = 0; i < kidcount; i++)
                    {
                        DistributeColorScore(selectedSPA1.parrs[i] as PA,
                                        selectedSPA2.parrs[i] as PA,
                                        val / kidcount, colorlikelyhood, matSPADist, colIndex);
                    }
                }
            }
        }


        #region utility

        /// <summary>
        /// Sets index to 0..n-1 in list order; the overloads below do the same for PAs and nodes,
        /// so these numbers are only valid until the list is renumbered.
        /// </summary>
        public void NumberElement(List<SPA> spas)
        {
            int c = 0;
            foreach (SPA spa in spas)
                spa.index = c++;                    
        }

        public void NumberElement(List<PA> pas)
        {
            int c = 0;
            foreach (PA spa in pas)
                spa.index = c++;
        }

        public void NumberElement(List<ComponentGraphNode> nodes)
        {
            int c = 0;
            foreach (ComponentGraphNode node in nodes)
                node.index = c++;
        }



        /// <summary>
        /// After normalising, each value becomes exp(-v * v / (2 * sigma2)), so 0 maps to 1 and
        /// larger distances fall towards 0. Example: v = 0.5 with sigma2 = 0.25 gives exp(-0.5),
        /// about 0.607. The matrix is changed in place.
        /// </summary>
        public void Convert2SimilarityMat(double[,] distanceMat, double sigma2)
        {
            //using a transformation to convert it as similarity mat, also normalize the value between 0 and 1
            HelperFunction.NormalizeData(distanceMat);
            int rc = distanceMat.GetLength(0);
            int cc = distanceMat.GetLength(1);
            for (int i = 0; i < rc; i++)
            {
                for (int j = 0; j < cc; j++)
                {
                    double val = distanceMat[i, j];
                    distanceMat[i, j] = Math.Exp(-val * val / sigma2 / 2);
                }
            }

        }

        /// <summary>
        /// Linear version: each normalised distance v becomes 1 - v, so 0.3 becomes 0.7; the matrix
        /// is changed in place.
        /// </summary>
        public void Convert2SimilarityMat(double[,] distanceMat)
        {
            //using a transformation to convert it as similarity mat, also normalize the value between 0 and 1
            HelperFunction.NormalizeData(distanceMat);
            int rc = distanceMat.GetLength(0);
            int cc = distanceMat.GetLength(1);
            for (int i = 0; i < rc; i++)
            {
                for (int j = 0; j < cc; j++)
                {
                    double val = distanceMat[i, j];
                    distanceMat[i, j] = 1.0 - val;
                }
            }

        }

        
        #endregion


    }

}
