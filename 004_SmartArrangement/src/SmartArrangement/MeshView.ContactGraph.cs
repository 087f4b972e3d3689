/*
 * Draws screen-space overlays for the view and builds the mesh's part structure and contact graph.
 * The overlays are user strokes, descriptor and embedding points, a 2D visualization graph and
 * component bounding boxes. Each 2D draw method pushes both matrix stacks, switches to a
 * pixel-aligned orthographic projection with the origin at the bottom-left, draws with depth test
 * and lighting off, and pops the stacks again so the 3D camera survives. DividMeshIntoCompnents
 * splits a mesh into vertex-connected components, and MergeCoherentPatches repeatedly groups
 * components that have coincident vertices. BuildContactGraph_KDTree and BuildContactGraph sample
 * every component, mark components whose samples come closer than the contact threshold as
 * adjacent, and then turn that adjacency into Contact edges of componentGraph. These methods share
 * meshRecord, meshComponents, componentGraph and samplepoints, so the contact builders must run
 * after meshComponents has been filled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MyGeometry;
using Tao.OpenGl;

namespace SmartArrangement
{
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        /// <summary>
        /// Empties the in-progress and the finished lists for both object and annotation strokes,
        /// then calls Refresh so the next paint no longer shows them.
        /// </summary>
        public void ClearStrokes()
        {
            screenAnnotatePoints.Clear();
            allScreenAnnotatePoints.Clear();
            allScreenStrokePoints.Clear();
            screenStrokePoints.Clear();
            Refresh();
        }
        #region draw strokes

        /// <summary>
        /// Draws the stroke being drawn and every finished object stroke as black 2-pixel
        /// polylines; an empty current stroke draws nothing because DrawPoints2D returns early on
        /// empty lists.
        /// </summary>
        private void DrawObjectStrokes()
        {
            DrawPoints2D(screenStrokePoints, Color.Black, 2);
            foreach (List<Vector2d> obj in allScreenStrokePoints)
            {
                DrawPoints2D(obj, Color.Black, 2);
            }
        }
        /// <summary>
        /// Annotation strokes use the same path as object strokes but are orange and 7 pixels wide.
        /// </summary>
        private void DrawAnnotateStrokes()
        {
            DrawPoints2D(screenAnnotatePoints, Color.Orange, 7);
            foreach (List<Vector2d> anno in allScreenAnnotatePoints)
            {
                DrawPoints2D(anno, Color.Orange, 7);
            }
        }


        #endregion

        /// <summary>
        /// Plots two 2D descriptor points per part pair in three passes: every pair in the given
        /// colour, then the pairs of the current component graph in salmon and 2 pixels larger,
        /// then currPair in blue. Later passes overdraw earlier ones, so highlighted points sit on
        /// top. When allPartPairs is set, currentComponentGraph must also be non-null, because the
        /// second pass reads its graphIndex without a check.
        /// </summary>
        private void DrawPartPairDescriptors(Color c, float width)
        {
            if (allPartPairs == null)
            {
                return;
            }

            // Both matrices are pushed before being reset, so the pops at the end restore the
            // caller's 3D projection and view unchanged.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, Width, 0, Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);

            // Depth test and culling are turned off so the points draw over the mesh, and lighting
            // is off so glColor3ub sets the visible colour directly.
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            //___ draw in simple color mode
            Gl.glColor3ub(c.R, c.G, c.B);

            Gl.glPointSize(width);
            Gl.glBegin(Gl.GL_POINTS);

            foreach (PartPair pair in allPartPairs)
            {
                Gl.glVertex2d(pair.descp_theta1_phi.x, pair.descp_theta1_phi.y);
                Gl.glVertex2d(pair.descp_theta2_phi.x, pair.descp_theta2_phi.y);
            }
            Gl.glEnd();

            //___ draw currpair
            c = Color.Salmon;
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPointSize(width + 2);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (PartPair pair in allPartPairs)
            {
                if (pair.graphIndex == currentComponentGraph.graphIndex)
                {
                    Gl.glVertex2d(pair.descp_theta1_phi.x, pair.descp_theta1_phi.y);
                    Gl.glVertex2d(pair.descp_theta2_phi.x, pair.descp_theta2_phi.y);
                }
            }
            Gl.glEnd();


            if (currPair != null)
            {
                c = Color.Blue;
                Gl.glColor3ub(c.R, c.G, c.B);
                Gl.glPointSize(width + 2);
                Gl.glBegin(Gl.GL_POINTS);

                Gl.glVertex2d(currPair.descp_theta1_phi.x, currPair.descp_theta1_phi.y);
                Gl.glVertex2d(currPair.descp_theta2_phi.x, currPair.descp_theta2_phi.y);

                Gl.glEnd();
            }

            // Line width and point size go back to 1 and culling and depth test are re-enabled,
            // but lighting stays disabled on return, so any lit drawing that follows must enable
            // it again.
            Gl.glLineWidth(1.0f);
            Gl.glPointSize(1.0f);

            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            // The pops mirror the pushes, and the matrix mode ends as MODELVIEW.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }


        /// <summary>
        /// Draws every embedding point in the given colour, then marks the current PA, SPA and PA
        /// pair in blue at 2 pixels larger. The SPAs listed as compatible with the current SPA are
        /// drawn in purple after its blue point. Nothing is drawn while embeddingPoints is null,
        /// even when a current selection exists.
        /// </summary>
        private void DrawEmbeddingPoints(Color c, float width)
        {
            if (embeddingPoints == null)
            {
                return;
            }

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, Width, 0, Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);

            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            //___ draw in simple color mode
            Gl.glColor3ub(c.R, c.G, c.B);

            Gl.glPointSize(width);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (Vector2d point in this.embeddingPoints)
            {
                Gl.glVertex2d(point.x, point.y);
                Gl.glVertex2d(point.x, point.y);
            }
            Gl.glEnd();

            //___ draw current selection
            Color c1 = Color.Salmon;
            if (currPA != null)
            {
                c1 = Color.Blue;
                Gl.glColor3ub(c1.R, c1.G, c1.B);
                Gl.glPointSize(width + 2);
                Gl.glBegin(Gl.GL_POINTS);

                Gl.glVertex2d(currPA.embeddingPoint.x, currPA.embeddingPoint.y);

                Gl.glEnd();
            }

            if (currSPA != null)
            {
                c1 = Color.Blue;
                Gl.glColor3ub(c1.R, c1.G, c1.B);
                Gl.glPointSize(width + 2);
                Gl.glBegin(Gl.GL_POINTS);

                Gl.glVertex2d(currSPA.embeddingPoint.x, currSPA.embeddingPoint.y);

                Gl.glEnd();

                // The compatible triplets are drawn only when currSPA carries such a list; each
                // one is shown at its own embedding point.
                if (currSPA.compatibleTriplets != null)
                {
                    c1 = Color.Purple;
                    Gl.glColor3ub(c1.R, c1.G, c1.B);
                    Gl.glPointSize(width + 2);
                    Gl.glBegin(Gl.GL_POINTS);

                    foreach (SPA spa in currSPA.compatibleTriplets)
                    {
                        Gl.glVertex2d(spa.embeddingPoint.x, spa.embeddingPoint.y);
                    }

                    Gl.glEnd();
                }
            }


            if (currPAPair != null)
            {
                c1 = Color.Blue;
                Gl.glColor3ub(c1.R, c1.G, c1.B);
                Gl.glPointSize(width + 2);
                Gl.glBegin(Gl.GL_POINTS);

                Gl.glVertex2d(currPAPair.embeddingPoint.x, currPAPair.embeddingPoint.y);

                Gl.glEnd();
            }

            Gl.glLineWidth(1.0f);
            Gl.glPointSize(1.0f);

            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }


        /// <summary>
        /// Draws the SPA and PA embedding points of every graph in currGraphs2Process in dark grey
        /// at width+1, then overlays the current PA and SPA and the SPA's compatible triplets. The
        /// early return tests embeddingPoints, not the graph list, so nothing appears until
        /// embeddingPoints is set. currGraphs2Process must be non-null by then, because the loop
        /// does not check it.
        /// </summary>
        private void DrawSPAEmbeddingPoints(Color c, float width)
        {
            if (embeddingPoints == null)
            {
                return;
            }


            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, Width, 0, Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);

            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            //___ draw in simple color mode
            foreach (ComponentGraph g in currGraphs2Process)
            {
                c = Color.FromArgb(64, 64, 64);
                // A graph whose SPA or PA list is null is skipped for that kind of point only; its
                // other list is still drawn.
                if (g.allSPAs != null)
                {
                    Gl.glColor3ub(c.R, c.G, c.B);
                    Gl.glPointSize(width + 1);
                    Gl.glBegin(Gl.GL_POINTS);
                    foreach (SPA spa in g.allSPAs)
                    {
                        Gl.glVertex2d(spa.embeddingPoint.x, spa.embeddingPoint.y);
                    }
                    Gl.glEnd();
                }

                if (g.allPAs != null)
                {
                    Gl.glColor3ub(c.R, c.G, c.B);
                    Gl.glPointSize(width + 1);
                    Gl.glBegin(Gl.GL_POINTS);
                    foreach (PA pa in g.allPAs)
                    {
                        Gl.glVertex2d(pa.embeddingPoint.x, pa.embeddingPoint.y);
                    }
                    Gl.glEnd();
                }
            }

            //___ draw current selection
            if (currPA != null)
            {
                Color c1 = Color.Blue;
                Gl.glColor3ub(c1.R, c1.G, c1.B);
                Gl.glPointSize(width + 2);
                Gl.glBegin(Gl.GL_POINTS);

                Gl.glVertex2d(currPA.embeddingPoint.x, currPA.embeddingPoint.y);

                Gl.glEnd();
            }

            if (currSPA != null)
            {
                Color c1 = Color.Blue;
                Gl.glColor3ub(c1.R, c1.G, c1.B);
                Gl.glPointSize(width + 2);
                Gl.glBegin(Gl.GL_POINTS);
                Gl.glVertex2d(currSPA.embeddingPoint.x, currSPA.embeddingPoint.y);
                Gl.glEnd();

                if (currSPA.compatibleTriplets != null)
                {
                    c1 = Color.Purple;
                    Gl.glColor3ub(c1.R, c1.G, c1.B);
                    Gl.glPointSize(width + 2);
                    Gl.glBegin(Gl.GL_POINTS);

                    foreach (SPA spa in currSPA.compatibleTriplets)
                    {
                        Gl.glVertex2d(spa.embeddingPoint.x, spa.embeddingPoint.y);
                    }

                    Gl.glEnd();
                }
            }

            Gl.glLineWidth(1.0f);
            Gl.glPointSize(1.0f);

            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }


        /// <summary>
        /// Draws the points in list order as a smoothed line strip, then draws a dot of the same
        /// width at each point. A single-point list therefore still shows up as a dot, since a line
        /// strip with one vertex draws nothing. Null or empty lists return before any GL state
        /// changes.
        /// </summary>
        private void DrawPoints2D(List<Vector2d> points, Color c, float width)
        {
            if (points == null || points.Count < 1)
            {
                return;
            }

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, Width, 0, Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);

            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            //___ draw in simple color mode
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(width);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            Gl.glBegin(Gl.GL_LINE_STRIP);
            foreach (Vector2d p in points)
            {
                Gl.glVertex2d(p.x, p.y);
            }
            Gl.glEnd();

            // Point size is left at the given width on return; only the line width and line
            // smoothing are reset below.
            Gl.glPointSize(width);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (Vector2d p in points)
            {
                Gl.glVertex2d(p.x, p.y);
            }
            Gl.glEnd();

            Gl.glLineWidth(1.0f);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Draws edges as 2-pixel anti-aliased lines, each in its own grey level, then draws nodes
        /// as 15-pixel smoothed points in their colours. The selected node gets a filled green
        /// square drawn last. With square = 4 the rectangle spans pos ± 4, which is 8 pixels wide
        /// and smaller than the 15-pixel node point, so it shows as a mark inside the node. g, its
        /// edges and its nodes must be non-null.
        /// </summary>
        private void DrawVisualizationGraph(VisGraph g)
        {
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, Width, 0, Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);

            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);
            Gl.glLineWidth(2.0f);
            Gl.glBegin(Gl.GL_LINES);
            foreach (VisGraphEdge e in g.edges)
            {
                // Setting the colour between glBegin and glVertex is allowed, so both ends of each
                // edge take that edge's grey value.
                Gl.glColor3ub(e.gray, e.gray, e.gray);
                Gl.glVertex2d(e.start.pos.x, e.start.pos.y);
                Gl.glVertex2d(e.end.pos.x, e.end.pos.y);
            }
            Gl.glEnd();

            Gl.glLineWidth(1.0f);


            Gl.glEnable(Gl.GL_POINT_SMOOTH);
            Gl.glHint(Gl.GL_POINT_SMOOTH_HINT, Gl.GL_NICEST);
            int square = 4;
            Gl.glPointSize(15.0f);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (VisGraphNode n in g.nodes)
            {
                Gl.glColor3ub(n.color.R, n.color.G, n.color.B);
                Gl.glVertex2d(n.pos.x, n.pos.y);
            }
            Gl.glEnd();
            Gl.glPointSize(1.0f);

            if (currSelectedVisNode != null)
            {
                Gl.glColor3ub(0, 128, 0);
                Gl.glRectd(currSelectedVisNode.pos.x - square, currSelectedVisNode.pos.y - square, currSelectedVisNode.pos.x + square, currSelectedVisNode.pos.y + square);
            }

            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glDisable(Gl.GL_POINT_SMOOTH);
            
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Makes spatialgraphs[gindex] the current graph and points meshComponents and
        /// metaComponents at its lists. Later edits through those fields therefore change that
        /// graph's own lists. An out-of-range gindex throws.
        /// </summary>
        public void SetCurrentGraph()
        {
            currgraph = spatialgraphs[gindex];
            meshComponents = currgraph.meshComponents;
            metaComponents = currgraph.metaComponents;
        }

        /// <summary>
        /// Splits a mesh into connected components by breadth-first search over vertex adjacency.
        /// Each unvisited vertex seeds a search that floods AdjVV, collects the faces touching the
        /// reached vertices, and copies their positions in visit order, so subvertexPos[3k..3k+2]
        /// belongs to vertices[k]. For example, two separate triangles on vertices 0–2 and 3–5 give
        /// two components {0,1,2} and {3,4,5}. An isolated vertex becomes a component with no
        /// faces.
        /// </summary>
        public List<MeshComponent> DividMeshIntoCompnents(Mesh m)
        {
            List<MeshComponent> components = new List<MeshComponent>();
            Mesh mesh = m;
            int vertexCount = mesh.VertexCount;
            bool[] marker = new bool[vertexCount];
            double[] vertexPos = mesh.VertexPos;
            for (int i = 0; i < vertexCount; i++)
            {
                if (!marker[i])
                {
                    // Vertices are marked when they are enqueued, not when they are dequeued, so
                    // each vertex enters the queue at most once even when it is reachable from
                    // several neighbours.
                    marker[i] = true;
                    List<int> vertices = new List<int>();
                    Queue<int> queue = new Queue<int>();
                    queue.Enqueue(i);
                    while (queue.Count > 0)
                    {
                        int v0 = queue.Dequeue();
                        vertices.Add(v0);
                        foreach (int nei in mesh.AdjVV[v0])
                        {
                            if (!marker[nei])
                            {
                                marker[nei] = true;
                                queue.Enqueue(nei);
                            }
                        }
                    }
                    // A face touches several vertices of the component, so the set keeps each face
                    // index once.
                    Set<int> faces = new Set<int>();
                    foreach (int vi in vertices)
                    {
                        foreach (int fi in mesh.AdjVF[vi])
                        {
                            faces.Add(fi);
                        }
                    }
                    List<double> subvertexPos = new List<double>();
                    foreach (int vi in vertices)
                    {
                        int index = vi*3;
                        subvertexPos.Add(vertexPos[index]);
                        subvertexPos.Add(vertexPos[index + 1]);
                        subvertexPos.Add(vertexPos[index+2]);
                    }
                    MeshComponent component = new MeshComponent(vertices.ToArray(), subvertexPos.ToArray(), faces.ToArray());
                    component.CreateMesh(m);
                    component.FindBoundingBox();
                    components.Add(component);
                }
            }
            // Indices, colours and per-component group indices are assigned only after the whole
            // list is built, because they are assigned over the full list.
            AssignMeshComponnetIndex(components);
            AssignMeshComponnetColor(components);
            foreach (MeshComponent c in components)
            {
                c.InitComponentGroupIndices();
            }
            return components;
        }


        /// <summary>
        /// Repeatedly finds two components that own vertices at the same position (within 1e-6) and
        /// passes that pair to GroupComponents. Each pass stops at the first such pair, and the
        /// loop exits only when a full pass finds none. The kd-tree is built once over every mesh
        /// vertex, with the vertex index as its tag, so a query result can be traced back to its
        /// component through vertexComponentIndices. Nothing happens when the mesh or
        /// meshComponents is null.
        /// </summary>
        public void MergeCoherentPatches()
        {
            if (meshRecord.Mesh == null || meshComponents == null)
            {
                return;
            }

            Mesh mesh = meshRecord.Mesh;

            // Copies the flat x,y,z array into an N×3 matrix for alglib: count is the row and
            // index advances by 3 per vertex.
            double[,] pointset = new double[mesh.VertexCount, 3];
            int count = 0;
            for (int index = 0; count < mesh.VertexCount; count++)
            {
                pointset[count, 0] = mesh.VertexPos[index];
                pointset[count, 1] = mesh.VertexPos[index + 1];
                pointset[count, 2] = mesh.VertexPos[index + 2];
                index += 3;
            }
            //___ setup key points
            int[] pointkey = new int[mesh.VertexCount];
            int i;
            for (i = 0; i < mesh.VertexCount; i++)
            {
                pointkey[i] = i;
            }

            //___ kd tree build
            int nx, ny, normtype;
            // normtype 2 selects Euclidean distance in alglib, and ny = 0 means the tree stores
            // only coordinates and tags.
            nx = 3;  // dimension;
            ny = 0;  // no separate tags
            normtype = 2;
            alglib.kdtree kdt;

            int k = 5;
            double[,] result_x = new double[0, 0];
            int[] result_tag = new int[0];

            Program.OutputText("building kd tree ... ", true);
            alglib.kdtreebuildtagged(pointset, pointkey, nx, ny, normtype, out kdt);
            Program.OutputText("looking for coherent patches ... ", true);

            //___ for each key points -- a cover of the entire mesh
            while (true)
            {
                // The vertex-to-component map is rebuilt from the current meshComponents at the
                // start of every pass, so it follows whatever GroupComponents left in the list.
                // Vertices that belong to no component keep the default 0.
                int[] vertexComponentIndices = new int[mesh.VertexCount];
                int componenetindex = 0;
                foreach (MeshComponent mc in meshComponents)
                {
                    foreach (int index in mc.vertexIndex)
                    {
                        vertexComponentIndices[index] = componenetindex;
                    }
                    componenetindex++;
                }

                bool markend = false;
                MeshComponent c1 = null;
                MeshComponent c2 = null;
                k = 5;
                foreach (MeshComponent mc in meshComponents)
                {
                    markend = false;
                    foreach (int vi in mc.vertexIndex) //___ for each vertex in mesh component (less distortion)
                    {
                        {
                            double[] p = { mesh.VertexPos[vi * 3], mesh.VertexPos[vi * 3 + 1], mesh.VertexPos[vi * 3 + 2] };
                            // Self-matches are included, so one of the k = 5 results is the query
                            // vertex itself; the c != mc test discards it along with any other
                            // vertices of the same component.
                            alglib.kdtreequeryknn(kdt, p, k, true); // find other component
                            alglib.kdtreequeryresultsx(kdt, ref result_x);
                            alglib.kdtreequeryresultstags(kdt, ref result_tag);
                            for (int i1 = 0; i1 < k; i1++)
                            {
                                MeshComponent c = meshComponents[vertexComponentIndices[result_tag[i1]]];

                                if (c != mc)
                                {
                                    double dx = result_x[i1, 0] - p[0];
                                    double dy = result_x[i1, 1] - p[1];
                                    double dz = result_x[i1, 2] - p[2];
                                    double dsit = Math.Sqrt(dx * dx + dy * dy + dz * dz);

                                    // Only near-zero distances count, which treats vertices
                                    // duplicated along a seam as one shared point rather than
                                    // merging parts that are merely close.
                                    if (dsit < 0.000001)
                                    {
                                        c1 = mc;
                                        c2 = c;
                                        markend = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (markend)
                        {
                            break;
                        }
                    }
                    if (markend)
                    {
                        break;
                    }
                }
                // No coincident pair was found in this pass, so merging is finished.
                if (c1 == null || c2 == null)
                {
                    break;
                }
                List<MeshComponent> toGroup = new List<MeshComponent>();
                toGroup.Add(c1);
                toGroup.Add(c2);
                GroupComponents(toGroup);
            }
            Program.OutputText("done ... # components = " + meshComponents.Count, true);
        }

        /// <summary>
        /// Reloads the mesh components of each graph in turn; a null list is ignored.
        /// </summary>
        public void LoadOriginalMeshComponents(List<ComponentGraph> graphs)
        {
            if (graphs == null)
            {
                return;
            }
            foreach (ComponentGraph g in graphs)
            {
                LoadMeshComponentsforGraph(g);
            }
        }

        /// <summary>
        /// Detects contacts with a kd-tree. Each component gets about 1000 × (its area / total
        /// area) uniform samples plus all its own vertices, and every sample is tagged with the
        /// component's position in meshComponents. For example, a component with 2.5 of a total
        /// area of 10 gets 250 samples plus its vertices. A component below 0.1 % of the area gets
        /// no uniform samples and relies only on its vertices. Each sample then runs a radius query
        /// of ContactDistanceThreshold, and any hit from another component makes the two components
        /// adjacent.
        /// </summary>
        public void BuildContactGraph_KDTree()
        {
            if (meshComponents == null)
            {
                return;
            }

            Mesh mesh = meshRecord.Mesh;
            double totalArea = mesh.ComputeFaceArea();
            int totalNumofSamples = 1000; // this number could be automatically determined or vaired depending on the dataset

            Program.OutputText("sampling parts ... ", true);
            
            List<List<Vector3d>> ptlists = new List<List<Vector3d>>();
            List<Vector3d> ptlist = new List<Vector3d>();
            List<int> indexlist = new List<int>();
            int index = 0;
            foreach (MeshComponent m in meshComponents)
            {
                if (m.mesh == null)
                {
                    m.CreateMesh(mesh);
                }

                // Components without their own mesh get one built from the full mesh first, since
                // both the area ratio and the sampler need it.
                Vector3d scale = m.boundingBox.scale;

                double ratio = m.mesh.ComputeFaceArea() / totalArea;
                int numofSamples = (int)(ratio * totalNumofSamples);

                SurfaceSampler sampler = new SurfaceSampler(m.mesh);
                List<Vector3d> points = sampler.GetUniformSampling(numofSamples);


                for(int i=0;i<m.mesh.VertexCount;i++)
                {
                    points.Add(new Vector3d(m.mesh.VertexPos, i * 3));
                }

                ptlist.AddRange(points);
                ptlists.Add(points);

                for (int i = 0; i < points.Count; i++)
                {
                    indexlist.Add(index);
                }

                index++;
            }
            // samplepoints briefly holds every sample and is replaced after the query loop by the
            // samples that touched another component.
            this.samplepoints = ptlist;

            int N = ptlist.Count;
            double[,] allpts = new double[N, 3];
            for (int i = 0; i < N; i++)
            {
                allpts[i, 0] = ptlist[i].x;
                allpts[i, 1] = ptlist[i].y;
                allpts[i, 2] = ptlist[i].z;
            }

            int nx = 3;
            int ny = 0;
            int normtype = 2;
            alglib.kdtree kdt;
            double[,] resultX=new double[0,0];
            int[] resultT=new int[0];

            Program.OutputText("building kd tree for sampled points ... ", true);
            // The tag is the list position of the owning component, which is why
            // meshComponents[resultindex] below recovers it.
            alglib.kdtreebuildtagged(allpts, indexlist.ToArray(), nx, ny, normtype, out kdt);

            List<Vector3d> filteredPts = new List<Vector3d>();
            Program.OutputText("build contacts ... ", true);

            double r0 = this.opt.ContactDistanceThreshold;  // influence radius   
     
            for (int ci=0;ci<meshComponents.Count;ci++)
            {
                MeshComponent mc1 = meshComponents[ci];
                foreach (Vector3d p1 in ptlists[ci])
                {
                    // The query point itself is among the results because self-matches are
                    // included, but it is skipped because its tag equals mc1's position.
                    int nfound = alglib.kdtreequeryrnn(kdt, p1.ToArray(), r0, true);
                    alglib.kdtreequeryresultsx(kdt, ref resultX);
                    alglib.kdtreequeryresultstags(kdt, ref resultT);

                    for (int i = 0; i < nfound; i++)
                    {
                        int resultindex = resultT[i];
                        MeshComponent mc2 = meshComponents[resultindex];
                        if (mc2 != mc1)
                        {
                            // A sample is added once for every hit from another component, so
                            // filteredPts can hold the same point several times.
                            filteredPts.Add(p1);
                            mc1.AddAdjComponent(mc2);
                            mc2.AddAdjComponent(mc1);
                        }
                    }
                }

            }
            this.samplepoints = filteredPts;
            Program.OutputText(" -- creating contact graph ...", true);
            // CreateComponentGraph must run before edges are added, because edges index
            // componentGraph.nodes by componentIndex. That index must therefore match the node
            // order.
            CreateComponentGraph();
            foreach (MeshComponent c in meshComponents)
            {
                if (c.adjComponents != null)
                {
                    int cindex = c.componentIndex;
                    foreach (MeshComponent mc in c.adjComponents)
                    {
                        int index1 = mc.componentIndex;
                        ComponentGraphEdge edge = new ComponentGraphEdge(componentGraph.nodes[cindex], componentGraph.nodes[index1], false);
                        edge.type = ComponentEdgeType.Contact;
                        // Adjacency is stored in both directions, so each contact is offered once
                        // from each side. Contains drops the second copy only as far as
                        // ComponentGraphEdge equality treats the two as the same edge.
                        if (!componentGraph.edges.Contains(edge))
                        {
                            componentGraph.edges.Add(edge);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds contacts by brute force, with the same sampling as BuildContactGraph_KDTree. For
        /// each sample of component i, it scans every sample of every other component and keeps
        /// only the nearest one that lies within the threshold. Unlike the kd-tree version, one
        /// sample links i to a single component. For example, with a threshold of 0.1, a sample
        /// 0.02 from B and 0.05 from C links only to B. The cost grows with the square of the total
        /// number of samples.
        /// </summary>
        public void BuildContactGraph()
        {
            if (meshComponents == null)
            {
                return;
            }
            Mesh mesh = meshRecord.Mesh;
            double totalArea = mesh.ComputeFaceArea();
            int totalNumofSamples = 1000; // this number could be automatically determined or vaired depending on the dataset

            Program.OutputText("sampling parts ... ", true);
            List<List<Vector3d>> ptlists = new List<List<Vector3d>>();
            List<int> indexlist = new List<int>();
            int index = 0;
            foreach (MeshComponent m in meshComponents)
            {
                if (m.mesh == null)
                {
                    m.CreateMesh(mesh);
                }

                Vector3d scale = m.boundingBox.scale;

                double ratio = m.mesh.ComputeFaceArea() / totalArea;
                int numofSamples = (int)(ratio * totalNumofSamples);

                SurfaceSampler sampler = new SurfaceSampler(m.mesh);
                List<Vector3d> points = sampler.GetUniformSampling(numofSamples);

                for (int i = 0; i < m.mesh.VertexCount; i++)
                {
                    points.Add(new Vector3d(m.mesh.VertexPos, i * 3));
                }
                
                ptlists.Add(points);
                for (int i = 0; i < points.Count; i++)
                {
                    indexlist.Add(index);
                }

                index++;
            }

            List<Vector3d> samplepoints = new List<Vector3d>();

            int sl = ptlists.Count;
            
            Program.OutputText("find contacts ... ", true);
            double distanceThreshold = this.opt.ContactDistanceThreshold;
            for (int i = 0; i < sl; i++)
            {
                foreach (Vector3d pt1 in ptlists[i])
                {
                    // activeIndex stays -1 when no sample of another component lies strictly
                    // closer than the threshold, and such a sample is then neither recorded nor
                    // linked.
                    double mindist = double.MaxValue;
                    int activeIndex = -1;

                    for (int j = 0; j < sl; j++)
                    {
                        if (j != i)
                        {
                            foreach (Vector3d pt2 in ptlists[j])
                            {
                                double dist = (pt2 - pt1).Length();
                                // Both tests are strict, so a point exactly at the threshold
                                // distance is not a contact.
                                if (dist < mindist && dist<distanceThreshold)
                                {
                                    mindist = dist;
                                    activeIndex = j;
                                }
                            }
                        }
                    }

                    if (activeIndex != -1)
                    {
                        samplepoints.Add(pt1);

                        MeshComponent c1 = meshComponents[i];
                        MeshComponent c2 = meshComponents[activeIndex];

                        c1.AddAdjComponent(c2);
                        c2.AddAdjComponent(c1);
                    }
                }
            }

            // Replaces the view's samplepoints with the samples that found a contact, one entry
            // per such sample.
            this.samplepoints = samplepoints;

            Program.OutputText(" -- creating contact graph ...", true);
            // Edges are built from the recorded adjacency exactly as in the kd-tree version, with
            // the same need for componentIndex to match the node order.
            CreateComponentGraph();
            foreach (MeshComponent c in meshComponents)
            {
                if (c.adjComponents != null)
                {
                    int cindex = c.componentIndex;
                    foreach (MeshComponent mc in c.adjComponents)
                    {
                        int index1 = mc.componentIndex;
                        ComponentGraphEdge edge = new ComponentGraphEdge(componentGraph.nodes[cindex], componentGraph.nodes[index1], false);
                        edge.type = ComponentEdgeType.Contact;
                        if (!componentGraph.edges.Contains(edge))
                        {
                            componentGraph.edges.Add(edge);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws every component's bounding box in cornflower blue, then redraws the selected
        /// components and selectcomponent in lime on top. selectedMeshComponents is iterated
        /// without a null check, so it must always hold a list.
        /// </summary>
        private void DrawMeshComponentsBoxes()
        {
            if (meshComponents != null)
            {
                foreach (MeshComponent c in meshComponents)
                {
                    DrawProxy3D(c.boundingBox, Color.CornflowerBlue, 1);
                }
            }
            foreach (MeshComponent c in selectedMeshComponents)
            {
                DrawProxy3D(c.boundingBox, Color.Lime, 1);
            }
            if (selectcomponent != null)
            {
                DrawProxy3D(selectcomponent.boundingBox, Color.Lime, 1);
            }
        }

    }
}
