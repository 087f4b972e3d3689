/*
 * Edits, annotates and draws the part-connection graph behind the mesh view. User commands act on
 * the currently selected mesh components. They add or remove edges between two parts' graph nodes,
 * orient edges from entry parts or toward exit parts, record contact faces and group nodes into
 * face cycles, and face picks are carried across calls in selectedMCs and selectedFaceIdx. Contact
 * faces are stored on each edge as order codes 1 to 6, produced from signed axis codes by
 * CalculateContactFace or from polygon indices by CorrectContactFaceIndex, and translated by the
 * small mapping methods. The drawing methods render the graph flat in 2D, in 3D at box centers, or
 * at stored node positions, and RollingBall animates a loaded ball by transforming it and
 * repainting in a loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using MyGeometry;
using Tao.Platform.Windows;
using Tao.OpenGl;
using NumericalRecipes;

namespace ShapeGraph
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Connects the graph nodes of exactly two selected components unless an edge between them
        /// already exists. The duplicate check walks only n1.edges, so it finds edges listed on
        /// that node. A new edge takes its index from the current edge count and its position from
        /// the midpoint of the two meshes' bounding-box centers.
        /// </summary>
        public void AddAEdge()
        {
            // Add a existing edge to the graph
            // If user hasn't selected a pair of node, show a warning
            if (selectedMeshComponents.Count != 2)
            {
                MessageBox.Show(" Please select two edges!");
                return;
            }

            
            ModelGraphNode n1 = selectedMeshComponents[0].graphNode;
            ModelGraphNode n2 = selectedMeshComponents[1].graphNode;

            MeshComponent mc1 = n1.meshComponent;
            MeshComponent mc2 = n2.meshComponent;

            bool find = false;

            // The edge list is created on first use, so the first added edge has a list to join
            // and gets index 0.
            if (modelGraph.graphEdges == null)
                modelGraph.graphEdges = new List<ModelGraphEdge>();

            if (n1.edges != null)
            {
                foreach (var edge in n1.edges)
                {
                    ModelGraphEdge e = edge as ModelGraphEdge;
                    // An edge counts as already present when n2 is among its connecting nodes, and
                    // finding one skips creation entirely.
                    if (e.conntectingNodes.Contains(n2))
                    {
                        find = true;
                        break;
                    }
                }
            }
         
            if (!find)
            {
                // mid point of bounding box center
         
                Vector3d p1 = (mc1.mesh.MinCoord() + mc1.mesh.MaxCoord()) / 2.0;
                Vector3d p2 = (mc2.mesh.MinCoord() + mc2.mesh.MaxCoord()) / 2.0;
                // Each part's center is the middle of its mesh's min and max coordinates, and the
                // edge sits halfway between the two centers. For centers (0,0,0) and (2,0,0) the
                // edge is placed at (1,0,0).
                Vector3d midPoint = (p1 + p2)/2.0;

                // The last argument is the index the edge will have once it is appended below,
                // because Count is read before the Add.
                ModelGraphEdge newEdge = new ModelGraphEdge(midPoint, modelGraph.graphIndex, modelGraph.graphEdges.Count);
           
                newEdge.AddConnectingNode(n1);
                newEdge.AddConnectingNode(n2);
                modelGraph.graphEdges.Add(newEdge);
                
            }
          
            
        }

        /// <summary>
        /// Removes the first edge whose connecting nodes include both selected components' nodes,
        /// detaching it from both nodes' edge lists and from the graph. If no edge joins them,
        /// nothing changes.
        /// </summary>
        public void DeleteAEdge()
        {
            // Delete an existing edge from the graph
            // If user hasn't selected a pair of node, show a warning
            if (selectedMeshComponents.Count != 2)
            {
                MessageBox.Show(" Please select two edges!");
                return;
            }

            ModelGraphNode g1 = selectedMeshComponents[0].graphNode;
            ModelGraphNode g2 = selectedMeshComponents[1].graphNode;

            foreach (ModelGraphEdge e in modelGraph.graphEdges)
            {
                if (e.conntectingNodes.Contains(g1) && e.conntectingNodes.Contains(g2))
                {
                    g1.edges.Remove(e);
                    g2.edges.Remove(e);
                    modelGraph.graphEdges.Remove(e);
                    // Stopping right after the removal matters, because continuing a foreach over
                    // graphEdges after changing it would throw InvalidOperationException.
                    break;
                }
            }
        }

        /// <summary>
        /// Flags every selected node as an entry and orients each of its edges to start at that
        /// node and end at the edge's other endpoint. Edges are read as having exactly two
        /// connecting nodes. A later MarkExit on a neighbor rewrites the same edge's start and end.
        /// </summary>
        public void MarkEntry()
        {
            if (selectedMeshComponents.Count == 0)
            {
                MessageBox.Show("Please select at least one node!");
                return;
            }


            foreach (var n in selectedMeshComponents)
            {
                ModelGraphNode g = n.graphNode;
                g.isEntry = true;

                foreach (ModelGraphEdge e in g.edges)
                {
                    e.start = g;
                    // Picks whichever of the two connecting nodes is not g.
                    e.end = e.conntectingNodes[0] == g ? e.conntectingNodes[1] : e.conntectingNodes[0];
                }
            }

            
            

        }
        /// <summary>
        /// Flags every selected node as an exit and orients its edges toward it, then reverses any
        /// edge that fails the height test below. Setting start here, as in MarkEntry, is what
        /// makes DrawModelGraph3D draw the edge in red.
        /// </summary>
        public void MarkExit()
        {
            if (selectedMeshComponents.Count == 0)
            {
                MessageBox.Show("Please select at least one node!");
                return;
            }


            foreach (var n in selectedMeshComponents)
            {
                ModelGraphNode g = n.graphNode;
                g.isExit = true;

                foreach (ModelGraphEdge e in g.edges)
                {
                    e.end = g;
                    e.start = e.conntectingNodes[0] == g ? e.conntectingNodes[1] : e.conntectingNodes[0];

                    // Compares the height of the end box's points3[0] corner (the corner that
                    // GetBoundingboxSize subtracts from points3[6]) with the start box's center
                    // height. Example: the exit box corner is at y 2 and the neighbor's center at
                    // y 1, so start and end are swapped and the edge runs from the exit to the
                    // neighbor.
                    if (e.end.meshComponent.boundingBox.points3[0].pos[1] > e.start.meshComponent.boundingBox.center.pos[1])
                    {
                       ModelGraphNode temp = e.end;
                       e.end = e.start;
                       e.start = temp;
                    }
                        

                }
            }
        }
       
        /// <summary>
        /// Recomputes each edge's position after parts have moved, rebuilds visContactPoints from
        /// those positions in edge order, and repaints. Every edge needs two connecting nodes with
        /// meshes.
        /// </summary>
        public void UpdateEdges()
        {
            foreach (ModelGraphEdge e in modelGraph.graphEdges)
            {
                ModelGraphNode node1 = e.conntectingNodes[0];
                ModelGraphNode node2 = e.conntectingNodes[1];


                // mid point of bounding box center

                Vector3d p1 = (node1.meshComponent.mesh.MinCoord() + node1.meshComponent.mesh.MaxCoord()) / 2.0;
                Vector3d p2 = (node2.meshComponent.mesh.MinCoord() + node2.meshComponent.mesh.MaxCoord()) / 2.0;
                e.pos = (p1 + p2) / 2.0;
                e.UpdatePos();
            }

            // The list is replaced rather than appended to, so after this call it holds exactly
            // one point per edge, in graphEdges order.
            visContactPoints = new List<Vector3d>();
            foreach (ModelGraphEdge e in modelGraph.graphEdges)
            {
                visContactPoints.Add(e.pos);
            }

            // Refresh repaints the control immediately, so the updated contact points show at
            // once.
            Refresh();
        }

        /// <summary>
        /// Chooses, for every edge, the pair of bounding-box faces where its two parts meet and
        /// stores them in faceIndex as order codes. For each axis it measures the two possible gaps
        /// between one box's points3[0] corner and the other box's points3[6] corner and keeps the
        /// smallest. That gap is encoded as a signed axis number whose magnitude is the axis plus
        /// one and whose sign tells which face of node1 touches.
        /// </summary>
        public void CalculateContactFace()
        {
            double[] sideErr = new double[modelGraph.graphNodes.Count];
            for (int i = 0; i < modelGraph.graphNodes.Count; i++)
            {
                var node = modelGraph.graphNodes[i];
                double maxEdgeLen = double.MinValue;
                for (int j = 0; j < 3; j++)
                {
                    double edgeLen = node.meshComponent.boundingBox.points3[6].pos[j] - node.meshComponent.boundingBox.points3[0].pos[j];
                    if (edgeLen > maxEdgeLen) maxEdgeLen = edgeLen;
                }
                sideErr[i] = maxEdgeLen;
            }

            List<Vector3d> directions = new List<Vector3d>(){new Vector3d(1, 0, 0), new Vector3d(-1, 0, 0), 
                                               new Vector3d(0, 1, 0), new Vector3d (0 , -1, 0),
                                               new Vector3d (0, 0, 1), new Vector3d (0, 0, -1)};

            foreach (ModelGraphEdge edge in modelGraph.graphEdges)
            {
                ModelGraphNode node1 = edge.conntectingNodes[0];
                ModelGraphNode node2 = edge.conntectingNodes[1];

                // Pick the face
                int faceIndex = 0;
                double bestMaxErr = double.MaxValue;

                // Pick the axis with the smallest gap between the boxes
                for (int j = 0; j < 3; j ++)
                {
                    // maxDist1 is the gap when node1's points3[0] side meets node2's points3[6]
                    // side along axis j, and maxDist2 is the reverse. Example on x: node1 spans 0
                    // to 1 and node2 spans 1.02 to 2, so maxDist1 is 2, maxDist2 is 0.02, and
                    // faceIndex becomes +1.
                    double maxDist1 = Math.Abs( node1.meshComponent.boundingBox.points3[0].pos[j] - node2.meshComponent.boundingBox.points3[6].pos[j] );
                    double maxDist2 = Math.Abs(node2.meshComponent.boundingBox.points3[0].pos[j] - node1.meshComponent.boundingBox.points3[6].pos[j]);
                    // Because the comparisons are strict, an axis whose two gaps are equal is
                    // never chosen, and an earlier axis keeps its place when a later one ties
                    // bestMaxErr.
                    if (maxDist1 < maxDist2 && maxDist1 < bestMaxErr)
                    {
                        bestMaxErr = maxDist1;
                        faceIndex = -(j+1);
                    }
                    else if (maxDist2 < maxDist1 && maxDist2 < bestMaxErr)
                    {
                        bestMaxErr = maxDist2;
                        faceIndex = j+1;
                    }
                }

                // faceIndex stays 0 only when no axis was chosen. The loop then stops, so this
                // edge and every later edge are not assigned a new pair.
                if (faceIndex == 0)
                {
                    Program.OutputText("Wrong calculation!", true);
                    break;
                }

                edge.faceIndex[0] = faceIndex;
                // The second part touches with the opposite face of the same axis, so its code is
                // the negation: +1 for node1 means -1 for node2.
                edge.faceIndex[1] = -faceIndex;
            }

            // Converts every stored signed code to an order code. In the example above, +1 stays 1
            // and -1 becomes 3. A value outside ±1 to ±3, such as 0, becomes -1.
            foreach (ModelGraphEdge e in modelGraph.graphEdges)
            {
                e.faceIndex[0] = MapSignToOrder(e.faceIndex[0]);
                e.faceIndex[1] = MapSignToOrder(e.faceIndex[1]);
            }
        }
        /// <summary>
        /// Centers the points on the given centroid, packs them row by row into a count-by-3 array
        /// and runs the NumericalRecipes SVD on it. It then picks the smallest of the singular
        /// values w[1] to w[3], using the 1-based indices the loops are written with. The result is
        /// rows 1 to 3 of the matching column of u, returned as a vector.
        /// </summary>
        private Vector3d FittingPlane(List<Vector3d> points, Vector3d centroid)
        {
            int count = points.Count;
            double[] vertices = new double[count * 3];
            int vertexIdx = 0;
            foreach (Vector3d v in points)
            {
                // Subtracting the centroid first makes the decomposition measure spread around
                // that point rather than offset from the origin.
                Vector3d vv = v - centroid;
                for (int i = 0; i < 3; i++)
                    vertices[vertexIdx++] = vv[i];
            }

            // compute SVD 
            SVD svd = new SVD(vertices, count, 3);

            double min = double.MaxValue;
            int minIdx = -1;
            for (int i = 1; i < 4; i++)
            {
                if (svd.w[i] < min)
                {
                    min = svd.w[i];
                    minIdx = i;
                }
            }

            return new Vector3d(svd.u[1, minIdx], svd.u[2, minIdx], svd.u[3, minIdx]);
        }

        /// <summary>
        /// Translates an order code 1 to 6 into a bounding-box polygon index 0 to 5, and returns -1
        /// for any other input. Combined with MapSignToOrder it gives the same result as
        /// MapSignToPolygonIndex; for example, -1 becomes order 3 and then polygon 2.
        /// </summary>
        private int MapPolygonIndex(int direction)
        {
            int proxyUpdateMap = -1;

            switch (direction)
            {
                case 1:
                    proxyUpdateMap = 4;
                    break;
                case 3:
                    proxyUpdateMap = 2;
                    break;
                case 6:
                    proxyUpdateMap = 3;
                    break;
                case 5:
                    proxyUpdateMap = 5;
                    break;
                case 4:
                    proxyUpdateMap = 1;
                    break;
                case 2:
                    proxyUpdateMap = 0;
                    break;
            }
            return proxyUpdateMap;
        }

        /// <summary>
        /// Translates a signed axis code (±1, ±2, ±3) directly into a polygon index, for example +2
        /// into 3 and -3 into 0. Other inputs return -1.
        /// </summary>
        private int MapSignToPolygonIndex(int direction)
        {
            int proxyUpdateMap = -1;

            switch (direction)
            {
                case 1:
                    proxyUpdateMap = 4;
                    break;
                case -1:
                    proxyUpdateMap = 2;
                    break;
                case 2:
                    proxyUpdateMap = 3;
                    break;
                case -2:
                    proxyUpdateMap = 5;
                    break;
                case 3:
                    proxyUpdateMap = 1;
                    break;
                case -3:
                    proxyUpdateMap = 0;
                    break;
            }
            return proxyUpdateMap;
        }

        /// <summary>
        /// Translates a signed axis code into the order code kept in faceIndex: +1 to 1, -3 to 2,
        /// -1 to 3, +3 to 4, -2 to 5 and +2 to 6. Anything else gives -1.
        /// </summary>
        private int MapSignToOrder(int direction)
        {
            int proxyUpdateMap = -1;
            switch (direction)
            {
                case 1:
                    proxyUpdateMap = 1;
                    break;
                case -1:
                    proxyUpdateMap = 3;
                    break;
                case 2:
                    proxyUpdateMap = 6;
                    break;
                case -2:
                    proxyUpdateMap = 5;
                    break;
                case 3:
                    proxyUpdateMap = 4;
                    break;
                case -3:
                    proxyUpdateMap = 2;
                    break;
            }
            return proxyUpdateMap;
        }
        /// <summary>
        /// Reverses MapSignToPolygonIndex, turning a polygon index 0 to 5 back into a signed axis
        /// code; for example, polygon 5 gives -2.
        /// </summary>
        private int InverseMapPolygonIndex(int direction)
        {
            int proxyUpdateMap = -1;
            switch (direction)
            {
                case 4:
                    proxyUpdateMap = 1;
                    break;
                case 2:
                    proxyUpdateMap = -1;
                    break;
                case 3:
                    proxyUpdateMap = 2;
                    break;
                case 5:
                    proxyUpdateMap = -2;
                    break;
                case 1:
                    proxyUpdateMap = 3;
                    break;
                case 0:
                    proxyUpdateMap = -3;
                    break;
            }
            return proxyUpdateMap;
        }
        /// <summary>
        /// Reverses MapPolygonIndex, turning a polygon index 0 to 5 into an order code 1 to 6.
        /// CorrectContactFaceIndex uses it so that hand-picked faces are stored in the same code
        /// that CalculateContactFace produces. Other inputs return -1.
        /// </summary>
        private int InverseMapPolygonIndex2(int direction)
        {
            int proxyUpdateMap = -1;
            switch (direction)
            {
                case 4:
                    proxyUpdateMap = 1;
                    break;
                case 2:
                    proxyUpdateMap = 3;
                    break;
                case 3:
                    proxyUpdateMap = 6;
                    break;
                case 5:
                    proxyUpdateMap = 5;
                    break;
                case 1:
                    proxyUpdateMap = 4;
                    break;
                case 0:
                    proxyUpdateMap = 2;
                    break;
            }
            return proxyUpdateMap;
        }

        /// <summary>
        /// Returns the box extent on each axis as points3[6] minus points3[0]. For corners (1,2,3)
        /// and (4,6,3) the size is (3,4,0).
        /// </summary>
        public Vector3d GetBoundingboxSize(PolyProxy bb)
        {
            Vector3d temp = new Vector3d();

            temp.x = bb.points3[6].pos.x - bb.points3[0].pos.x;
            temp.y = bb.points3[6].pos.y - bb.points3[0].pos.y;
            temp.z = bb.points3[6].pos.z - bb.points3[0].pos.z;

            return temp;
        }

        /// <summary>
        /// Each call with one component selected advances that component's picked face through
        /// polygon indices 0 to 5, wrapping back to 0. Up to two components are kept in
        /// selectedMCs, with their faces in the parallel list selectedFaceIdx. Example: pick A (A
        /// gets 0), pick A again (1), pick B (B gets 0), then pick C: A is dropped and the lists
        /// hold B and C.
        /// </summary>
        public void SelectBoxFacesByComponent()
        {
            if (selectedMeshComponents.Count() != 1)
            {
                MessageBox.Show("Please choose only one bounding box.");
                return;
            }
            int idx = -1;
            // Looks for the component among those already holding a face pick; idx stays -1 when
            // it is new.
            for (int ii = 0; ii < selectedMCs.Count; ii++ )
            {
                if (selectedMCs[ii] == selectedMeshComponents[0])
                    idx = ii;
            }
            // The oldest entry is removed from both lists together, so their positions stay
            // aligned.
            if (selectedMCs.Count() >= 2 && idx == -1)
            {
                selectedMCs.RemoveAt(0);
                selectedFaceIdx.RemoveAt(0);
            }
            if (idx == -1)
            {
                selectedMCs.Add(selectedMeshComponents[0]);
                // A new entry starts at -1, so the increment below turns it into face 0.
                selectedFaceIdx.Add(-1);
                idx = selectedMCs.Count() - 1;
            }
            selectedFaceIdx[idx] = (selectedFaceIdx[idx] + 1) % 6;
        }


        /// <summary>
        /// Overwrites the contact faces of the edge joining the two components picked with
        /// SelectBoxFacesByComponent, using their currently chosen polygon indices. faceIndex[0]
        /// always belongs to the edge's first connecting node, so the picks are swapped when gn1 is
        /// the edge's second node. Both pick lists are cleared afterward, even when no edge joins
        /// the two.
        /// </summary>
        public void CorrectContactFaceIndex()
        {
            if (selectedMCs.Count() != 2)
            {
                MessageBox.Show("Please choose two bounding boxes.");
                return;
            }
            ModelGraphNode gn1 = selectedMCs[0].graphNode;
            ModelGraphNode gn2 = selectedMCs[1].graphNode;
            foreach (ModelGraphEdge mge in gn1.edges)
            {
                if (mge.conntectingNodes.Contains(gn2))
                {
                    if (mge.conntectingNodes[0] == gn1)
                    {
                        mge.faceIndex[0] = InverseMapPolygonIndex2(selectedFaceIdx[0]);
                        mge.faceIndex[1] = InverseMapPolygonIndex2(selectedFaceIdx[1]);
                    }
                    else
                    {
                        mge.faceIndex[0] = InverseMapPolygonIndex2(selectedFaceIdx[1]);
                        mge.faceIndex[1] = InverseMapPolygonIndex2(selectedFaceIdx[0]);
                    }
                    break;
                }
            }
            selectedMCs.Clear();
            selectedFaceIdx.Clear();
        }

        /// <summary>
        /// Records the selected components' nodes as one face cycle. The nodes become the face's
        /// vertices, and the edges GetSubgraph returns in ingoingEdges become its edges. Nothing
        /// happens when nothing is selected, the cycle list is created on first use, and every call
        /// appends a new face, even for a repeated selection.
        /// </summary>
        public void Labelcycle()
        {// build a node graph from selected components
            if (selectedMeshComponents.Count == 0)
                return;
            List<ModelGraphNode> nodes = new List<ModelGraphNode>();
            foreach (var mc in selectedMeshComponents)
            {
                nodes.Add(mc.graphNode);
            }
            Subgraph subGraph = modelGraph.GetSubgraph(nodes);

            if (modelGraph.faceCycles == null)
                modelGraph.faceCycles = new List<Face>();

            Face fc = new Face();
            fc.vertices.AddRange(nodes);
            for (int i = 0; i < subGraph.ingoingEdges.Count; i++)
            {
                fc.edges.Add(subGraph.ingoingEdges[i]);
            }
            modelGraph.faceCycles.Add(fc);
        }

        /// <summary>
        /// Draws the graph flat, at 2D positions from modelGraph.nodePos indexed by componentIndex.
        /// Each part is a filled disk in its palette color and each edge is a dim gray line.
        /// Nothing is drawn while the graph has no edges, even if it has nodes.
        /// </summary>
        public void DrawModelGraph()
        {
            if (modelGraph.graphEdges == null || modelGraph.graphEdges.Count == 0) return;

            // Lighting is off so that glColor3ub sets flat colors directly, and it is switched
            // back on at the end for the rest of the scene.
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            ////////////////////////////////////////////////
            //// draw nodes

            float R = 6;  // node size
            int numSeg = 100; // segments
            // This PI value is a full turn, about 2π, so stepping t by PI/100 traces the whole
            // circle of radius R with 100 vertices.
            float PI = 6.2832F;
            float theta = PI / numSeg;

            Gl.glPointSize(2);

            foreach (MeshComponent mc in modelGraph.meshComponents)
            {
                Point3 center = mc.boundingBox.center;

                Color c = colorMall[mc.colorIdx];
                Vector2d circleCenter = modelGraph.nodePos[mc.componentIndex];
                Gl.glColor3ub(c.R, c.G, c.B);
                {
                    Gl.glBegin(Gl.GL_POLYGON);
                    for (float t = 0; t < PI; t += theta)
                    {
                        Gl.glVertex2d(circleCenter.x + R * Math.Cos(t), circleCenter.y + R * Math.Sin(t));
                    }
                    Gl.glEnd();
                }

            }

            ////////////////////////////////////////////////
            ///  Draw Edges

            Color lineColor = Color.DimGray;

            // Width and color are set before glBegin, since line width cannot change between
            // glBegin and glEnd.
            Gl.glColor3ub(lineColor.R, lineColor.G, lineColor.B);
            Gl.glLineWidth(2);
            Gl.glBegin(Gl.GL_LINES);

            // All edges go into one GL_LINES batch, with two vertices per edge.
            for (int i = 0; i < modelGraph.graphEdges.Count; i++)
            {
                MeshComponent mc1 = modelGraph.graphEdges[i].conntectingNodes[0].meshComponent;
                MeshComponent mc2 = modelGraph.graphEdges[i].conntectingNodes[1].meshComponent;

                Vector2d pt1 = modelGraph.nodePos[mc1.componentIndex];
                Vector2d pt2 = modelGraph.nodePos[mc2.componentIndex];

                Gl.glVertex2d(pt1.x, pt1.y);
                Gl.glVertex2d(pt2.x, pt2.y);

            }
            Gl.glEnd();

            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws the graph in model space. A sphere marks each part's bounding-box center, colored
        /// by nodeType; the two cut-pair lists for mcIdx are drawn in red and green; the remaining
        /// edges are red when oriented by MarkEntry or MarkExit and black otherwise. A tag of 1
        /// selects larger spheres and thinner edges. When ShowComponentProxy is set, the faces
        /// picked with SelectBoxFacesByComponent are highlighted last.
        /// </summary>
        public void DrawModelGraph3D(int tag)
        {
            if (modelGraph == null || modelGraph.graphEdges == null || modelGraph.graphEdges.Count == 0) return;

            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);

           

            ////////////////////////////////////////////////
            //// draw nodes

            double R = 0.03;
            if (tag == 1) R = 0.04;

            // One quadric serves every sphere and is deleted after the node loop.
            Glu.GLUquadric quad = Glu.gluNewQuadric();

            foreach (ModelGraphNode mg in modelGraph.graphNodes)
            {
                Point3 center = mg.meshComponent.boundingBox.center;
                // A negative nodeType falls back to palette color 0 without changing the node.
                Color c = colorMall[mg.nodeType < 0 ? 0 : mg.nodeType];
                Gl.glColor3ub(c.R, c.G, c.B);
                {

                    Gl.glPushMatrix();
                    // Push and pop keep each translation local to its own sphere.
                    Gl.glTranslated(center.pos.x, center.pos.y, center.pos.z);

                    Glu.gluSphere(quad, R, 40, 40);

                    Gl.glPopMatrix();
                }
            }
            Glu.gluDeleteQuadric(quad);

            ////////////////////////////////////////////////
            //// draw cut pairs
            
            Gl.glLineWidth(4);

            if ( modelGraph.equCutpairs != null && modelGraph.equCutpairs.Count > 0 && mcIdx >= 0)
            {
                Gl.glBegin(Gl.GL_LINES);

                Color colorC1 = Color.Red;
                Color colorC2 = Color.Green;
                Color colorG = Color.Black;

                // cutSet is a field rebuilt from both lists of this mcIdx. The edge pass below
                // skips its members, so cut edges are not drawn over in black or red.
                cutSet = new List<ModelGraphEdge>();
                // equCutpairs holds two lists per index, at 2*mcIdx and 2*mcIdx+1, drawn red and
                // green in that order.
                cutSet.AddRange(modelGraph.equCutpairs[2 * mcIdx]);
                cutSet.AddRange(modelGraph.equCutpairs[2 * mcIdx + 1]);

                for (int i = 0; i < 2; i++)
                {
                    if (i % 2 == 0) colorG = colorC1;
                    else colorG = colorC2;

                    foreach (ModelGraphEdge e in modelGraph.equCutpairs[2*mcIdx+i])
                    {
                        ModelGraphNode n1 = e.conntectingNodes[0];
                        ModelGraphNode n2 = e.conntectingNodes[1];

                        Point3 p1 = n1.meshComponent.boundingBox.center;
                        Point3 p2 = n2.meshComponent.boundingBox.center;

                        Gl.glColor3ub(colorG.R, colorG.G, colorG.B);
                        Gl.glVertex3d(p1.pos.x, p1.pos.y, p1.pos.z);
                        Gl.glVertex3d(p2.pos.x, p2.pos.y, p2.pos.z);
                    }
                }
                Gl.glEnd();
            }

            Color lineColor = Color.Black;

            Gl.glColor3ub(lineColor.R, lineColor.G, lineColor.B);
            Gl.glLineWidth(3);
            if (tag == 1) Gl.glLineWidth(2);

            Gl.glBegin(Gl.GL_LINES);

            ModelGraphEdge f = null;

            foreach (ModelGraphEdge e in modelGraph.graphEdges)
            {
                if (cutSet != null && cutSet.Contains(e))
                    continue;

                ModelGraphNode n1 = e.conntectingNodes[0];
                ModelGraphNode n2 = e.conntectingNodes[1];
              
                // An edge counts as oriented once its start is set, and oriented edges are colored
                // red.
                if ((f != null && e == f) || (e.start != null) )
                {
                    Gl.glColor3ub((byte)255, (byte)0, (byte)0);
                }
                else
                    Gl.glColor3ub(lineColor.R, lineColor.G, lineColor.B);

                Gl.glVertex3d(n1.meshComponent.boundingBox.center.pos.x,
                    n1.meshComponent.boundingBox.center.pos.y,
                    n1.meshComponent.boundingBox.center.pos.z);
                
                Gl.glVertex3d(n2.meshComponent.boundingBox.center.pos.x,
                    n2.meshComponent.boundingBox.center.pos.y,
                    n2.meshComponent.boundingBox.center.pos.z);
            }
            Gl.glEnd();

            ////////////////////////////////////////////////
            //// draw propagation faces

            if (f != null)
            {
                if (f.faceIndex[0] != 0)
                {

                    int f1 = MapPolygonIndex(f.faceIndex[0]);
                    int f2 = MapPolygonIndex(f.faceIndex[1]);

                    DrawProxy_Highlight(f.conntectingNodes[0].meshComponent.boundingBox, f1, 1);
                    DrawProxy_Highlight(f.conntectingNodes[1].meshComponent.boundingBox, f2, 1);
                }
            }
            // selectedFaceIdx runs parallel to selectedMCs, so entry ii is the face chosen for box
            // ii; it is drawn with highlight mode 2.
            if (ShowComponentProxy && (selectedMCs != null))
            {
                for (int ii = 0; ii < selectedMCs.Count; ii++)
                {
                    DrawProxy_Highlight(selectedMCs[ii].boundingBox, selectedFaceIdx[ii], 2);
                }
            }

            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws the graph at each node's stored pos3D instead of its box center, with small
        /// spheres and thin lines. Edges in cutPairs[mcIdx] are drawn first, green if dummy and red
        /// otherwise, and are remembered so the later pass over all edges skips them. That later
        /// pass draws dummy edges gray and the rest black.
        /// </summary>
        public void DrawMatchedModelGraph()
        {



            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            double R = 0.015;

            List<ModelGraphNode> subgroup = new List<ModelGraphNode>();
            if (modelGraph.equSubgraphs != null && mcIdx > -1)
            {
                foreach(var a in modelGraph.equSubgraphs[mcIdx].nodeSets)
                    subgroup.Add(a);
            }

            Glu.GLUquadric quad = Glu.gluNewQuadric();

           
            foreach (ModelGraphNode mg in modelGraph.graphNodes)
            {
                // A nodeType of -1 is rewritten to 0 on the node itself, so the palette lookup
                // never sees -1 and the change remains after drawing.
                if (mg.nodeType == -1) mg.nodeType = 0;

                Color c = colorMall[mg.nodeType];
                Gl.glColor3ub(c.R, c.G, c.B);
                {

                    Gl.glPushMatrix();
                    Gl.glTranslated(mg.pos3D.x, mg.pos3D.y, mg.pos3D.z);

                    Glu.gluSphere(quad, R, 40, 40);

                    Gl.glPopMatrix();
                }
            }
            Glu.gluDeleteQuadric(quad);
            ////////////////////////////////////////////////
            //// draw cut pairs

            List<ModelGraphEdge> edges = new List<ModelGraphEdge>();
            Gl.glLineWidth(0.8f);


            // Cut pairs are drawn only when cutPairs is non-empty and mcIdx is set.
            if (cutPairs != null && cutPairs.Count > 0 && mcIdx >= 0)
            {
                Gl.glBegin(Gl.GL_LINES);

                Color colorC1 = Color.Red;
                Color colorC2 = Color.Green;

                foreach (ModelGraphEdge e in cutPairs[mcIdx])
                {
                    ModelGraphNode n1 = e.conntectingNodes[0];
                    ModelGraphNode n2 = e.conntectingNodes[1];

                    if (e.isDummyEdge)
                        Gl.glColor3ub(colorC2.R, colorC2.G, colorC2.B);
                    else
                        Gl.glColor3ub(colorC1.R, colorC1.G, colorC1.B);




                    Gl.glVertex3d(n1.pos3D.x, n1.pos3D.y, n1.pos3D.z);
                    Gl.glVertex3d(n2.pos3D.x, n2.pos3D.y, n2.pos3D.z);

                    edges.Add(e);
                }

                Gl.glEnd();
            }

            ////////////////////////////////////////////////
            ///  Draw Edges

            Color lineColor = Color.Black;

            Gl.glColor3ub(lineColor.R, lineColor.G, lineColor.B);
            Gl.glLineWidth(1);

            Gl.glBegin(Gl.GL_LINES);


            foreach (ModelGraphEdge e in modelGraph.graphEdges)
            {
                // List.Contains is a linear scan, so this pass costs the number of edges times the
                // number of cut edges.
                if (edges.Contains(e)) continue;

                ModelGraphNode n1 = e.conntectingNodes[0];
                ModelGraphNode n2 = e.conntectingNodes[1];
                
                if (n1 == null || n2 == null) lineColor = Color.Black;

                if (e.isDummyEdge)
                {
                    Color tc = Color.Gray;
                    Gl.glColor3ub(tc.R, tc.G, tc.B);
                }
                else
                    Gl.glColor3ub(lineColor.R, lineColor.G, lineColor.B);

                Gl.glVertex3d(n1.pos3D.x, n1.pos3D.y, n1.pos3D.z);
                Gl.glVertex3d(n2.pos3D.x, n2.pos3D.y, n2.pos3D.z);
            }

            Gl.glEnd();

            

            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Marks the parts that rest on the ground and stores the ground height in
        /// ground_touch_ycoord. The ground is the lowest center y of any bounding-box polygon
        /// across all parts, and a part touches it when any of its box faces has a center within
        /// 0.015625 of that height. Example: with the lowest face center at 0, a part whose face
        /// center is at 0.01 is marked and one at 0.02 is not. Flags are only ever set here, and
        /// with no parts the stored height is double.MaxValue.
        /// </summary>
        public void FindGroundTouching(ModelGraph g)
        {
            if (g == null || g.meshComponents == null)
                return;

            List<MeshComponent> mcs = g.meshComponents;
            
            double min = double.MaxValue;
            Polygon p = null;
            foreach (var tmc in mcs)
            {
                var tmc0 = tmc as MeshComponent;
                
                // Height here is the y coordinate of each box face's center.
                foreach (var r in tmc.boundingBox.polygons)
                {
                    Polygon t = r as Polygon;
                    double dot = t.center.pos.y;
                    if (dot < min)
                    {
                        min = dot;
                        p = t;
                    }
                }
            }

            // min is the target
            double tolerence = 0.015625; // max value of the ground
            foreach (var tmc in mcs)
            {
                var tmc0 = tmc as MeshComponent;

                foreach (var r in tmc.boundingBox.polygons)
                {
                    Polygon t = r as Polygon;
                    double dot = t.center.pos.y;

                    if (Math.Abs(dot - min) < tolerence)
                    {
                        tmc0.isgroundcontact = true;
                        // One matching face is enough, so the scan of this part's faces stops.
                        break;
                    }
                }
            }
            g.ground_touch_ycoord = min;
        }

        /// <summary>
        /// Groups parts that share a name into new parent components, stored in a fresh
        /// g.metaComponents list. Each parent takes the group's parts as kids, or a part's own kids
        /// when it has them, becomes their parent, and builds its mesh with CreateMesh. Parts named
        /// "Unknown" are marked as visited but produce no parent. Ground contact is copied up only
        /// from kids already flagged, so FindGroundTouching has to run first.
        /// </summary>
        public void BuildMetaComponents(ModelGraph g)
        {
            g.metaComponents = new List<MeshComponent>();
            int nC = g.meshComponents.Count;
            // bFlag marks parts already placed in a group, so each part joins at most one. With
            // names A, B, A the groups are parts {0, 2} and {1}.
            bool[] bFlag = new bool[nC];
            for (int i = 0; i < nC; i++)
            {
                if (bFlag[i]) continue;
                List<MeshComponent> tmp = new List<MeshComponent>();
                tmp.Add(g.meshComponents[i]);
                bFlag[i] = true;
                string nA = g.meshComponents[i].name;
                if (nA == "Unknown") 
                { 
                    continue; 
                }
              
                for (int j = i + 1; j < nC; j++)
                {
                    if (bFlag[j]) continue;
                    string nB = g.meshComponents[j].name;
                    if (nB == nA)
                    {
                        
                        tmp.Add(g.meshComponents[j]);
                        bFlag[j] = true;
                    }
                }
                MeshComponent mc = new MeshComponent(null); // just a virtual parent node
                List<MeshComponent> kids = new List<MeshComponent>();
                foreach (var t in tmp)
                {
                    var t0 = t as MeshComponent;
                    // Nesting is flattened one level: a part with kids contributes those kids
                    // instead of itself.
                    if (t0.kids == null) 
                        kids.Add(t0); 
                    else kids.AddRange(t0.kids);
                }
                mc.kids = kids;
                foreach (var t in kids)
                {
                    var t0 = t as MeshComponent;
                    // Each kid's parent is set to the new component, replacing any earlier parent.
                    t0.parent = mc;
                }
                mc.CreateMesh();
                g.metaComponents.Add(mc);

            }

            // Copies ground contact from kids up to their parent, and one touching kid is enough.
            foreach (var t in g.metaComponents)
                foreach (var k in t.kids)
                    if (k.isgroundcontact) { t.isgroundcontact = true; break; }
        }

        /// <summary>
        /// Animates the loaded ball dropping through the model and rolling along the parts it lands
        /// on, repainting after every move. Candidate parts are those whose names contain "bridge",
        /// "fork" or "output". Each loop steps the ball down, finds the first candidate whose box
        /// holds the ball's center, and checks for a mesh vertex just beneath the ball. On contact
        /// it rolls the ball horizontally along that part and removes the part from the candidates,
        /// and landing on an output part ends the animation after its roll.
        /// </summary>
        public void RollingBall()
        {

            if (trackball == null)
            {
                MessageBox.Show("Please Load a ball!");
                return;
            }
            List<ModelGraphNode> bridgeForkOutputNode = new List<ModelGraphNode>();
            List<ModelGraphNode> outputNode = new List<ModelGraphNode>();
           
            ModelGraphNode destNode = null;

            foreach (ModelGraphNode mg in modelGraph.graphNodes)
            {
               if ( (mg.name.Length>=6 && (mg.name.Contains("bridge"))) || ( mg.name.Length >= 4 &&   (mg.name.Contains("fork"))) )
                   bridgeForkOutputNode.Add(mg);
               if (mg.name.Contains("output"))
               {
                   destNode = mg;
                   bridgeForkOutputNode.Add(mg);
                   outputNode.Add(mg);
               }
            }

            // Each fall step is 1/400 of the model's height, so for a model 2 units tall the ball
            // drops 0.005 per frame.
            double stepLen = (modelGraph.mesh.MaxCoord().y - modelGraph.mesh.MinCoord().y) / 400;
            bool OutputFlag = false;
            // Up points along -y. Only the absolute value of the cosine against it is used below,
            // so its sign does not matter.
            Vector3d Up = new Vector3d(0, -1, 0);

            Vector3d step = new Vector3d(0, -stepLen, 0);

            Matrix4d step2 = Matrix4d.TranslationMatrix(step);

            Vector3d ballCenter = (trackball.MaxCoord() + trackball.MinCoord()) / 2;
            Vector3d target = new Vector3d();

            double minErr = 0.04;
            while (true)
           {

               if (OutputFlag) return;
               // Falling stops once the center is below minErr, so the model is assumed to rest
               // with its floor near y = 0.
               if (ballCenter.y < minErr) return;

               trackball.Transform(step2);

               this.Refresh();

               ballCenter = (trackball.MaxCoord() + trackball.MinCoord()) / 2;

               // check
               ModelGraphNode curNode = null;
               // minDist is the ball's lowest y, so target becomes the point directly under the
               // ball's center at the bottom of the ball.
               double minDist = trackball.MinCoord().y;
               bool found = true;

               foreach (ModelGraphNode mg1 in bridgeForkOutputNode)
               {
                   ModelGraphNode mg = mg1 as ModelGraphNode;
                   bool flag = false;
                   // The tests against the points3[0] and points3[6] corners are strict, so the
                   // center must lie inside the box, not on its boundary.
                   if (ballCenter.x > mg.meshComponent.boundingBox.points3[0].pos.x && ballCenter.x < mg.meshComponent.boundingBox.points3[6].pos.x &&
                       ballCenter.y > mg.meshComponent.boundingBox.points3[0].pos.y && ballCenter.y < mg.meshComponent.boundingBox.points3[6].pos.y &&
                       ballCenter.z > mg.meshComponent.boundingBox.points3[0].pos.z && ballCenter.z < mg.meshComponent.boundingBox.points3[6].pos.z)
                       flag = true;

                   if (!flag) continue;
                   target = ballCenter;
                   target.y = minDist;
                   for (int i = 0; i < mg.meshComponent.mesh.VertexCount; i++)
                   {
                       Vector3d v = new Vector3d(mg.meshComponent.mesh.VertexPos, i * 3);
                       // Only vertices within 0.05 of the ball's bottom point are treated as
                       // possible contacts.
                       if ((target - v).Length() > 0.05) continue;

                       // get the angle of v around the ball center
                       Vector3d m = v - ballCenter;
                       // ang is the cosine between the center-to-vertex direction and the
                       // vertical. Within 0.03 of ±1 the vertex lies almost straight above or
                       // below the center, which counts as contact and sets found to false.
                       double ang = m.Dot(Up) / m.Length();
                       if (Math.Abs( Math.Abs(ang) - 1) < 0.03)
                       {
                           found = false;
                           break;
                       }

                   }

                     // Only the first candidate that holds the ball is examined on each step,
                     // whether or not contact was found.
                     curNode = mg;
                   if (!found)
                   {
                       if (curNode.name.Contains("output"))
                       { // find output node
                           OutputFlag = true;
                       }
                   }
                   
                   break;
               }

               // A part that holds the ball without contact is also removed from the candidates
               // and is not tested again. When no part holds the ball, Remove(null) changes
               // nothing.
               if (curNode == null || found)
               {
                   bridgeForkOutputNode.Remove(curNode);
               }
               else
               {
                   Vector3d rotDir = new Vector3d();
                   double maxDist = double.MinValue;
                   Vector3d[] pt = new Vector3d[2];
                   // Finds the two mesh vertices that are farthest apart, and they set the rolling
                   // direction and distance. At an output part only vertices with y at or below
                   // minErr are considered. The search is quadratic in the vertex count.
                   for (int i = 0; i < curNode.meshComponent.mesh.VertexCount - 1; i++)
                   {
                       Vector3d v1 = new Vector3d(curNode.meshComponent.mesh.VertexPos, i * 3);
                       if (OutputFlag && v1.y > minErr) continue;
                       for (int j = i+1; j <curNode.meshComponent.mesh.VertexCount; j ++)
                       {
                           Vector3d v2 = new Vector3d(curNode.meshComponent.mesh.VertexPos, j * 3);
                           if (OutputFlag && v2.y > minErr) continue;
                           double dist = (v1 - v2).Length();
                           if (dist > maxDist)
                           {
                               rotDir = v1 - v2;
                               maxDist = dist;
                               pt[0] = v1; pt[1] = v2;
                           }
                       }
                   }

                   double d1 = (ballCenter - pt[0]).Length();
                   double d2 = (ballCenter - pt[1]).Length();
                   // The direction is turned to point toward the vertex farther from the ball, so
                   // the ball rolls away from the near end.
                   if (d1 < d2) 
                       rotDir = -1.0 * rotDir;

                   double ang = rotDir.Length();
                   // Fork parts roll only half the span.
                   if (curNode.name.Contains("fork"))
                       ang /= 2.0;

                   // Dropping the y component keeps the roll horizontal, and after normalizing,
                   // each frame moves span/frameRate. Example: a bridge spanning 2 gives 0.02 per
                   // frame, and over the 86 frames of the loop the ball travels 1.72; a fork with
                   // the same span travels 0.86.
                   rotDir[1] = 0;
                   rotDir = rotDir.Normalize();

                   int frameRate = 100;

                   double len = ang / frameRate;

                   rotDir *= len;

                   Matrix4d m1 = Matrix4d.TranslationMatrix(rotDir);

                   int counter = 0;

                   // The roll loop runs t+1 frames because it breaks only once counter exceeds t:
                   // 86 frames normally and 36 at an output part.
                   int t = (int)(frameRate * 0.85);
                   if (OutputFlag)
                   {
                       // At an output part the ball first drops straight down until its center
                       // height is below minErr, then rolls a shorter distance.
                       t = (int)(frameRate * 0.35);
                       while (true)
                       {
                           if (ballCenter.y < minErr) break;

                           trackball.Transform(step2);

                           ballCenter = (trackball.MaxCoord() + trackball.MinCoord()) / 2;
                           this.Refresh();
                       }
                               
                   }
                   while (true)
                   {

                       trackball.Transform(m1);
                       // Besides moving, the ball spins π/30 per frame about the axis along its
                       // bounding-box diagonal, applied around its center through TransformCenter.
                       Matrix4d rotMat = Matrix4d.RotationMatrix((trackball.MaxCoord() - trackball.MinCoord()).Normalize(),
                          Math.PI / 30.0);

                       trackball.TransformCenter(rotMat);

                       this.Refresh();

                       ballCenter = (trackball.MaxCoord() + trackball.MinCoord()) / 2;

                       counter++;

                       if (counter > t) break;
                   }

                   // Removing the part means each part is rolled on at most once. The outer loop
                   // then resumes falling and returns at its top if this was an output part.
                   bridgeForkOutputNode.Remove(curNode);

               }

           }
            
        }
    }

}
