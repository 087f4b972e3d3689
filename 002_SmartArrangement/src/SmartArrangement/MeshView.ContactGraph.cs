/*
 * Builds mesh components and a contact graph from a loaded mesh, and draws them along with several
 * screen-space overlays. DividMeshIntoCompnents splits the mesh into vertex-connected components.
 * MergeCoherentPatches then repeatedly fuses components that have coincident vertices.
 * BuildContactGraph_KDTree or BuildContactGraph samples each component's surface and links
 * components whose samples lie within opt.ContactDistanceThreshold, then adds Contact edges to
 * componentGraph. The 2D draw methods push both matrices, set a pixel-aligned orthographic
 * projection with the origin at the bottom-left, and pop both at the end, so the 3D view is left
 * unchanged. The shared state is meshComponents, selectedMeshComponents, samplepoints and
 * componentGraph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tao.OpenGl;
using MyGeometry;
using System.Drawing;
using Tao.Platform.Windows;

namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Draws every embedding point in colour c at point size width, then redraws the current
        /// PA, SPA and PA pair in blue at width + 2 so they stand out over the base pass; the SPA's
        /// compatible triplets are drawn in purple.
        /// </summary>
        private void DrawEmbeddingPoints(System.Drawing.Color c, float width)
        {
            // Returns before any matrix is pushed, so nothing needs popping on this path.
            if (embeddingPoints == null) return;

            // set projection matrix to be glOrtho2D
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            // One unit equals one pixel of the control, with y growing upward, so embedding points
            // must already be in window pixel coordinates.
            Glu.gluOrtho2D(0, base.Width, 0, base.Height);

            // set model-view matrix to draw on screen
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            // With culling, depth test and lighting off, the overlay draws on top of the 3D scene,
            // and glColor is used directly instead of material shading.
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPointSize(width);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (Vector2d p in embeddingPoints)
            {
                Gl.glVertex2d(p.x, p.y);
                Gl.glVertex2d(p.x, p.y);
            }
            Gl.glEnd();

            Color green = Color.Salmon;
            if (currPA != null)
            {
                green = Color.Blue;
                Gl.glColor3ub(green.R, green.G, green.B);
                // Highlights are drawn after the base points and 2 pixels larger, so they cover
                // the base dot at the same position.
                Gl.glPointSize((float)width + 2);

                Gl.glBegin(Gl.GL_POINTS);

                Gl.glVertex2d(currPA.embeddingPoint.x, currPA.embeddingPoint.y);

                Gl.glEnd();
            }
            if (currSPA != null)
            {
                green = Color.Blue;
                Gl.glColor3ub(green.R, green.G, green.B);
                Gl.glPointSize((float)width + 2);

                Gl.glBegin(Gl.GL_POINTS);

                Gl.glVertex2d(currSPA.embeddingPoint.x, currSPA.embeddingPoint.y);

                Gl.glEnd();

                // Triplets are drawn after the SPA itself, so a triplet at the same position as
                // the SPA shows purple.
                if (currSPA.compatibleTriplets != null)
                {
                    green = Color.Purple;
                    Gl.glColor3ub(green.R, green.G, green.B);
                    Gl.glPointSize((float)width + 2);

                    Gl.glBegin(Gl.GL_POINTS);
                    foreach (SPA s in currSPA.compatibleTriplets)
                        Gl.glVertex2d(s.embeddingPoint.x, s.embeddingPoint.y);
                    Gl.glEnd();
                }
            }
            if (currPAPair != null)
            {
                green = Color.Blue;
                Gl.glColor3ub(green.R, green.G, green.B);
                Gl.glPointSize((float)width + 2);

                Gl.glBegin(Gl.GL_POINTS);

                Gl.glVertex2d(currPAPair.embeddingPoint.x, currPAPair.embeddingPoint.y);

                Gl.glEnd();
            }

            // Puts point size and line width back to 1 and turns culling and depth testing back on
            // for the 3D passes that follow.
            Gl.glLineWidth(1);
            Gl.glPointSize(1);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            // Each stack is popped in its own matrix mode, matching the two pushes made at the
            // start.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Draws every SPA and PA of each graph in currGraphs2Process as dark-gray points at width
        /// + 1, then highlights the current PA and SPA as DrawEmbeddingPoints does. There is no
        /// PA-pair highlight here. The early return still depends on embeddingPoints even though
        /// the points come from the graphs.
        /// </summary>
        private void DrawSPAEmbeddingPoints(System.Drawing.Color c, float width)
        {
            if (embeddingPoints == null) return;

            // set projection matrix to be glOrtho2D
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, base.Width, 0, base.Height);

            // set model-view matrix to draw on screen
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            foreach (ComponentGraph g in currGraphs2Process)
            {
                // The fixed gray (64,64,64) is used for both SPAs and PAs, so only the highlighted
                // items differ in colour.
                Color bg = Color.FromArgb(64, 64, 64);
                if (g.allSPAs != null)
                {
                    Gl.glColor3ub(bg.R, bg.G, bg.B);
                    Gl.glPointSize((float)width + 1);

                    Gl.glBegin(Gl.GL_POINTS);
                    foreach (SPA spa in g.allSPAs)
                    {
                        Gl.glVertex2d(spa.embeddingPoint.x, spa.embeddingPoint.y);
                    }
                    Gl.glEnd();
                }
                if (g.allPAs != null)
                {
                    Gl.glColor3ub(bg.R, bg.G, bg.B);
                    Gl.glPointSize((float)width + 1);

                    Gl.glBegin(Gl.GL_POINTS);
                    foreach (PA p in g.allPAs)
                    {
                        Gl.glVertex2d(p.embeddingPoint.x, p.embeddingPoint.y);
                    }
                    Gl.glEnd();
                }
            }

            // Highlights are drawn after all graph points, so they sit on top of the gray
            // background points.
            Color green;
            if (currPA != null)
            {
                green = Color.Blue;
                Gl.glColor3ub(green.R, green.G, green.B);
                Gl.glPointSize((float)width + 2);

                Gl.glBegin(Gl.GL_POINTS);

                Gl.glVertex2d(currPA.embeddingPoint.x, currPA.embeddingPoint.y);

                Gl.glEnd();
            }
            if (currSPA != null)
            {
                green = Color.Blue;
                Gl.glColor3ub(green.R, green.G, green.B);
                Gl.glPointSize((float)width + 2);

                Gl.glBegin(Gl.GL_POINTS);

                Gl.glVertex2d(currSPA.embeddingPoint.x, currSPA.embeddingPoint.y);

                Gl.glEnd();

                if (currSPA.compatibleTriplets != null)
                {
                    green = Color.Purple;
                    Gl.glColor3ub(green.R, green.G, green.B);
                    Gl.glPointSize((float)width + 2);

                    Gl.glBegin(Gl.GL_POINTS);
                    foreach (SPA s in currSPA.compatibleTriplets)
                        Gl.glVertex2d(s.embeddingPoint.x, s.embeddingPoint.y);
                    Gl.glEnd();
                }
            }

            Gl.glLineWidth(1);
            Gl.glPointSize(1);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Draws the points as an open polyline (the last point is not joined back to the first)
        /// and then as dots of the same width. Null or empty input draws nothing.
        /// </summary>
        private void DrawPoints2D(List<Vector2d> points, System.Drawing.Color c, float width)
        {
            if (points == null || points.Count < 1) return;

            // set projection matrix to be glOrtho2D
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, base.Width, 0, base.Height);

            // set model-view matrix to draw on screen
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(width);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            // A single point gives a one-vertex strip, which draws no line, but the point pass
            // below still shows it.
            Gl.glBegin(Gl.GL_LINE_STRIP);
            foreach (Vector2d p in points)
            {
                Vector2d pp = p;
                Gl.glVertex2d(pp.x, pp.y);

            }
            Gl.glEnd();
            Gl.glPointSize(width);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (Vector2d p in points)
            {
                Vector2d pp = p;
                Gl.glVertex2d(pp.x, pp.y);
            }
            Gl.glEnd();

            // Resets line width and line smoothing and re-enables culling and depth test before
            // the matrices are restored.
            Gl.glLineWidth(1);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Draws the visualization graph in pixel coordinates: each edge is a 2-pixel smoothed line
        /// in its own gray level, each node is a 15-pixel smoothed point in its colour, and the
        /// selected node gets a green square on top.
        /// </summary>
        private void DrawVisualizationGraph(VisGraph g)
        {
            // set projection matrix to be glOrtho2D
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, base.Width, 0, base.Height);

            // set model-view matrix to draw on screen
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_DONT_CARE);
            Gl.glLineWidth(2);
            Gl.glBegin(Gl.GL_LINES);
            foreach (VisGraphEdge e in g.edges)
            {
                // The colour is set per edge inside glBegin/glEnd, which OpenGL allows. The gray
                // value is cast to byte, so it is read as a 0–255 intensity.
                Gl.glColor3ub((byte)e.gray, (byte)e.gray, (byte)e.gray);
                Gl.glVertex2d(e.start.pos.x, e.start.pos.y);
                Gl.glVertex2d(e.end.pos.x, e.end.pos.y);
            }
            Gl.glEnd();
            Gl.glLineWidth(1);

            Gl.glEnable(Gl.GL_POINT_SMOOTH);
            Gl.glHint(Gl.GL_POINT_SMOOTH_HINT, Gl.GL_DONT_CARE);
            // Half-width of the selection square: the square spans pos ± 4, i.e. 8 pixels, which
            // is smaller than the 15-pixel node dot and so marks its centre.
            double radius = 4;
            Gl.glPointSize(15);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (VisGraphNode c in g.nodes)
            {
                Gl.glColor3ub(c.color.R, c.color.G, c.color.B);
                Gl.glVertex2d(c.pos.x, c.pos.y);
            }
            Gl.glEnd();

            Gl.glPointSize(1);

            if (currSelectedVisNode != null)
            {
                Gl.glColor3ub((byte)0, (byte)128, (byte)0);
                // Drawn after the nodes with depth testing off, so the square always appears over
                // the selected node.
                Gl.glRectd(currSelectedVisNode.pos.x - radius, currSelectedVisNode.pos.y - radius,
                    currSelectedVisNode.pos.x + radius, currSelectedVisNode.pos.y + radius);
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
        /// metaComponents at that graph's lists. Methods that read meshComponents afterwards then
        /// act on this graph. gindex must be a valid index into spatialgraphs.
        /// </summary>
        public void SetCurrentGraph()
        {
            currgraph = spatialgraphs[gindex];
            meshComponents = currgraph.meshComponents;
            metaComponents = currgraph.metaComponents;
        }

        /// <summary>
        /// Splits the mesh into connected components by breadth-first search over vertex adjacency
        /// (AdjVV). Each component gets its vertex indices in BFS order, its flattened positions in
        /// the same order, and the set of faces touching those vertices. Indices, colours and group
        /// indices are assigned only after all components exist.
        /// </summary>
        public List<MeshComponent> DividMeshIntoCompnents(Mesh m)
        {
            var resultComponents = new List<MeshComponent>();
            var mesh = m;
            var numVertices = mesh.VertexCount;

            var visitedVertices = new bool[numVertices];

            var vertexPos = mesh.VertexPos;

            for (var i = 0; i < numVertices; ++i)
            {
                if (!visitedVertices[i])
                {
                    // Vertices are marked when enqueued, not when dequeued, so each vertex enters
                    // the queue once. A vertex with no neighbours becomes a one-vertex component.
                    visitedVertices[i] = true;

                    var subset = new List<int>();

                    var queue = new Queue<int>();
                    queue.Enqueue(i);

                    while (queue.Count > 0)
                    {
                        var currVertex = queue.Dequeue();
                        subset.Add(currVertex);

                        foreach (var adjIndex in mesh.AdjVV[currVertex])
                        {
                            var adjMeshIndex = (int)adjIndex;
                            if (!visitedVertices[adjMeshIndex])
                            {
                                visitedVertices[adjMeshIndex] = true;
                                queue.Enqueue(adjMeshIndex);
                            }
                        }
                    }

                    // Collected through a set because neighbouring vertices share faces; a face
                    // touching three vertices of the subset is still stored once.
                    var adjFaceSet = new Set<int>();
                    foreach (var index in subset)
                    {
                        var currMeshIndex = (int)index;
                        foreach (var f in mesh.AdjVF[currMeshIndex])
                        {
                            adjFaceSet.Add((int)f);
                        }
                    }

                    var componentPos = new List<double>();
                    foreach (var index in subset)
                    {
                        var currMeshIndex = (int)index;
                        // VertexPos is flat xyz, so vertex 5 reads entries 15, 16 and 17. Position
                        // k of componentPos belongs to subset[k].
                        var tripleIndex = currMeshIndex * 3;

                        componentPos.Add(vertexPos[tripleIndex]);
                        componentPos.Add(vertexPos[tripleIndex + 1]);
                        componentPos.Add(vertexPos[tripleIndex + 2]);
                    }
                    var thiscomponent = new MeshComponent(subset.ToArray(), componentPos.ToArray(), adjFaceSet.ToArray());
                    thiscomponent.CreateMesh(m);

                    thiscomponent.FindBoundingBox();
                    resultComponents.Add(thiscomponent);
                }
            }

            // Runs after the whole list is built, because the index and colour assignment look at
            // the complete set of components.
            AssignMeshComponnetIndex(resultComponents);

            AssignMeshComponnetColor(resultComponents);

            foreach (var mc in resultComponents)
            {
                mc.InitComponentGroupIndices();
            }

            return resultComponents;
        }

        /// <summary>
        /// Fuses components whose vertices coincide within 1e-6, such as patches that BFS split
        /// because their seam vertices are duplicated rather than shared. Each pass merges one pair
        /// through GroupComponents and then restarts the scan, until a full scan finds no pair.
        /// This ends because every merge lowers the component count by one.
        /// </summary>
        public void MergeCoherentPatches()
        {
            if (meshRecord.Mesh == null || meshComponents == null) return;
            var mesh = meshRecord.Mesh;
            // alglib needs an n×3 array, so the flat xyz buffer is copied row by row.
            var verticesPos = new double[mesh.VertexCount, 3];
            int j = 0, k = 0;
            while (j < mesh.VertexCount)
            {
                verticesPos[j, 0] = mesh.VertexPos[k];
                verticesPos[j, 1] = mesh.VertexPos[k + 1];
                verticesPos[j, 2] = mesh.VertexPos[k + 2];
                ++j;
                k += 3;
            }
            // Each point is tagged with its mesh vertex index, so query results can be traced back
            // to vertices.
            var tags = new int[mesh.VertexCount];
            for (j = 0; j < mesh.VertexCount; ++j)
            {
                tags[j] = j;
            }
            var nx = 3;
            var ny = 0;
            var normType = 2;
            alglib.kdtree tree;
            var tempR = new double[0, 0];
            var tempTag = new int[0];
            Program.OutputText("building kd tree ... ", true);
            // The tree is built once, outside the loop; merging changes only component membership,
            // not vertex positions.
            alglib.kdtreebuildtagged(verticesPos, tags, nx, ny, normType, out tree);
            Program.OutputText("looking for coherent patches ... ", true);
            while (true)
            {
                // Rebuilt every pass because GroupComponents removes and appends components, which
                // changes their positions in meshComponents.
                var vertexTagMap = new int[mesh.VertexCount];
                var subsetIndex = 0;
                foreach (var subset in meshComponents)
                {
                    foreach (var index in subset.vertexIndex)
                    {
                        vertexTagMap[index] = subsetIndex;
                    }
                    ++subsetIndex;
                }

                MeshComponent component1 = null;
                MeshComponent component2 = null;
                var numNeighbors = 5;

                foreach (var subset in meshComponents)
                {
                    var foundMatch = false;
                    foreach (var vertexIndex in subset.vertexIndex)
                    {
                        var currVertex = new double[] { mesh.VertexPos[vertexIndex * 3], mesh.VertexPos[vertexIndex * 3 + 1], mesh.VertexPos[vertexIndex * 3 + 2] };
                        // The query includes the vertex itself (selfmatch is true); that hit is
                        // skipped below because it belongs to the same component.
                        var numNeighbor = alglib.kdtreequeryknn(tree, currVertex, numNeighbors, true);
                        alglib.kdtreequeryresultsx(tree, ref tempR);
                        alglib.kdtreequeryresultstags(tree, ref tempTag);

                        for (j = 0; j < numNeighbor; ++j)
                        {
                            // The tag is a mesh vertex index, and vertexTagMap turns it into the
                            // index of the component that holds that vertex.
                            var neighborSubset = meshComponents[vertexTagMap[tempTag[j]]];
                            if (neighborSubset == subset)
                            {
                                continue;
                            }

                            var x = tempR[j, 0] - currVertex[0];
                            var y = tempR[j, 1] - currVertex[1];
                            var z = tempR[j, 2] - currVertex[2];
                            var dist = Math.Sqrt(x * x + y * y + z * z);

                            var tolerance = 0.000001;
                            // Only practically identical positions count; near but distinct
                            // vertices of two parts are not merged here.
                            if (dist < tolerance)
                            {
                                component1 = subset;
                                component2 = neighborSubset;

                                foundMatch = true;
                                break;
                            }
                        }
                        if (foundMatch)
                        {
                            break;
                        }
                    }
                    if (foundMatch)
                    {
                        break;
                    }
                }

                if (component1 != null && component2 != null)
                {
                    var pair = new List<MeshComponent>();
                    pair.Add(component1);
                    pair.Add(component2);
                    // GroupComponents also reindexes the list and replaces the selection with the
                    // merged component.
                    GroupComponents(pair);
                }
                else
                {
                    // A full scan found no coincident pair, so merging is finished.
                    break;
                }
            }

            Program.OutputText("done ... # components = " + meshComponents.Count, true);
        }

        /// <summary>
        /// Calls LoadMeshComponentsforGraph for each graph in order; a null list does nothing.
        /// </summary>
        public void LoadOriginalMeshComponents(List<ComponentGraph> graphs)
        {
            if (graphs == null) return;
            foreach (ComponentGraph c in graphs)
            {
                LoadMeshComponentsforGraph(c);
            }
        }

        /// <summary>
        /// Builds contact adjacency using a kd tree over surface samples. Each component gets
        /// uniform samples in proportion to its share of the mesh area, plus all of its vertices. A
        /// radius query around each sample links the component to every other component that has a
        /// sample within the threshold. The component graph is then created and its Contact edges
        /// are added.
        /// </summary>
        public void BuildContactGraph_KDTree()
        {
            if (meshComponents == null) return;

            //get smaples of components
            var mesh = meshRecord.Mesh;
            var surfaceArea = mesh.ComputeFaceArea();
            var pointDensity = 1000;

            Program.OutputText("sampling parts ... ", true);

            var componentsSamples = new List<List<Vector3d>>();

            var allSamples = new List<Vector3d>();
            var tags = new List<int>();

            var compCount = 0;
            foreach (var c in meshComponents)
            {
                if (c.mesh == null) c.CreateMesh(mesh);

                var scale = c.boundingBox.scale;
                var compSurfaceArea = c.mesh.ComputeFaceArea();
                var ratio = compSurfaceArea / surfaceArea;
                // For example, a component with 5% of the mesh area gets (int)(0.05 × 1000) = 50
                // uniform samples. One below 0.1% truncates to 0 and relies only on its vertices.
                var numSamples = (int)(ratio * pointDensity);

                var sampler = new SurfaceSampler(c.mesh);
                List<Vector3d> samples = sampler.GetUniformSampling(numSamples);
                for (var i = 0; i < c.mesh.VertexCount; ++i)
                {
                    samples.Add(new Vector3d(c.mesh.VertexPos, i * 3));
                }

                allSamples.AddRange(samples);
                componentsSamples.Add(samples);

                // Tags are the position of the component in meshComponents, because components are
                // visited in list order. That is why a tag can index meshComponents directly
                // below.
                for (var i = 0; i < samples.Count; ++i) tags.Add(compCount);

                ++compCount;
            }
            // Briefly holds every sample; it is replaced by the contact points once the queries
            // finish.
            samplepoints = allSamples;

            //using kd tree to create the graph
            var totalPointsCount = allSamples.Count;

            // num rows in xy
            var data = new double[totalPointsCount, 3];

            for (var i = 0; i < totalPointsCount; ++i)
            {
                data[i, 0] = allSamples[i].x;
                data[i, 1] = allSamples[i].y;
                data[i, 2] = allSamples[i].z;
            }

            var nx = 3; //xyz
            var ny = 0; //auxillary data
            var normType = 2; //euclid distance
            alglib.kdtree tree;

            var tempR = new double[0, 0];
            var tempTag = new int[0];

            Program.OutputText("building kd tree for sampled points ... ", true);
            alglib.kdtreebuildtagged(data, tags.ToArray(), nx, ny, normType, out tree);
            var contactPoints = new List<Vector3d>();
            Program.OutputText("build contacts ... ", true);
            //for each part, find near points from the other parts
            var thresh = opt.ContactDistanceThreshold;
            for (var i = 0; i < meshComponents.Count; ++i)
            {
                var currComponent = meshComponents[i];
                foreach (var sample in componentsSamples[i])
                {
                    // A radius query with selfmatch true, so the sample's own point is returned
                    // and then skipped by the same-component check.
                    var numNeighbor = alglib.kdtreequeryrnn(tree, sample.ToArray(), thresh, true);

                    alglib.kdtreequeryresultsx(tree, ref tempR);
                    alglib.kdtreequeryresultstags(tree, ref tempTag);

                    for (var j = 0; j < numNeighbor; ++j)
                    {
                        var neighborIndex = tempTag[j];
                        var neighborComponent = meshComponents[neighborIndex];
                        if (neighborComponent == currComponent) continue;

                        // The sample is added once per neighbour from another component, so a
                        // point touching several parts can appear more than once.
                        contactPoints.Add(sample);
                        // Both components are updated, so adjacency is recorded from each side.
                        currComponent.AddAdjComponent(neighborComponent);
                        neighborComponent.AddAdjComponent(currComponent);
                    }
                }
            }
            samplepoints = contactPoints;
            Program.OutputText(" -- creating contact graph ...", true);

            // Must run after adjacency is built and before the edge loop, which looks up
            // componentGraph.nodes by componentIndex; node order must match component indices.
            CreateComponentGraph();

            foreach (var c in meshComponents)
            {
                if (c.adjComponents == null) continue;


                var currIndex = c.componentIndex;
                foreach (var neighbor in c.adjComponents)
                {
                    var neighborComponent = neighbor;
                    var neighborIndex = neighborComponent.componentIndex;
                    var edge = new ComponentGraphEdge(componentGraph.nodes[currIndex], componentGraph.nodes[neighborIndex], false);
                    edge.type = ComponentEdgeType.Contact;

                    // Contains stops an edge equal to one already present from being added a
                    // second time.
                    if (!componentGraph.edges.Contains(edge))
                        componentGraph.edges.Add(edge);
                }
            }
        }

        /// <summary>
        /// Builds the same contact adjacency as BuildContactGraph_KDTree, but by brute force,
        /// comparing every sample with every sample of all other components. Each sample links only
        /// to the single component with the nearest sample under the threshold. For example, with a
        /// threshold of 0.05, a sample 0.02 from part B and 0.01 from part C links only to C. The
        /// cost grows with the square of the total sample count.
        /// </summary>
        public void BuildContactGraph()
        {
            if (meshComponents == null) return;

            //get smaples of components
            var mesh = meshRecord.Mesh;
            var surfaceArea = mesh.ComputeFaceArea();
            var pointDensity = 1000;

            Program.OutputText("sampling parts ... ", true);

            var componentsSamples = new List<List<Vector3d>>();

            var tags = new List<int>();

            var compCount = 0;
            foreach (var c in meshComponents)
            {
                if (c.mesh == null) c.CreateMesh(mesh);

                var compSurfaceArea = c.mesh.ComputeFaceArea();
                var ratio = compSurfaceArea / surfaceArea;
                var numSamples = (int)(ratio * pointDensity);

                var sampler = new SurfaceSampler(c.mesh);
                List<Vector3d> samples = sampler.GetUniformSampling(numSamples);

                for (var i = 0; i < c.mesh.VertexCount; ++i)
                {
                    samples.Add(new Vector3d(c.mesh.VertexPos, i * 3));
                }

                componentsSamples.Add(samples);

                for (var i = 0; i < samples.Count; ++i) tags.Add(compCount);

                ++compCount;
            }

            var contactPoints = new List<Vector3d>();
            Program.OutputText("find contacts ... ", true);
            //for each part, find near points from the other parts
            var thresh = opt.ContactDistanceThreshold;
            for (var i = 0; i < compCount; ++i)
            {

                foreach (var sample in componentsSamples[i])
                {
                    var min = double.MaxValue;
                    int minIndex = -1;

                    for (var j = 0; j < compCount; ++j)
                    {
                        if (j == i) continue;

                        foreach (var neighbor in componentsSamples[j])
                        {
                            var dist = (neighbor - sample).Length();
                            // min starts at double.MaxValue, so the first neighbour under the
                            // threshold is always taken, and closer ones replace it.
                            if (dist < min && dist < thresh)
                            {
                                min = dist;
                                minIndex = j;
                            }
                        }
                    }

                    // No other component has a sample within the threshold, so this sample makes
                    // no contact.
                    if (minIndex == -1) continue;

                    contactPoints.Add(sample);
                    var comp1 = meshComponents[i];
                    var comp2 = meshComponents[minIndex];
                    comp1.AddAdjComponent(comp2);
                    comp2.AddAdjComponent(comp1);
                }
            }
            samplepoints = contactPoints;
            Program.OutputText(" -- creating contact graph ...", true);

            CreateComponentGraph();

            foreach (var c in meshComponents)
            {
                if (c.adjComponents == null) continue;


                var currIndex = c.componentIndex;
                foreach (var neighbor in c.adjComponents)
                {
                    var neighborComponent = neighbor;
                    var neighborIndex = neighborComponent.componentIndex;
                    var edge = new ComponentGraphEdge(componentGraph.nodes[currIndex], componentGraph.nodes[neighborIndex], false);
                    edge.type = ComponentEdgeType.Contact;

                    if (!componentGraph.edges.Contains(edge))
                        componentGraph.edges.Add(edge);
                }
            }
        }



        /// <summary>
        /// Draws every component's bounding box in cornflower blue, then redraws the selected
        /// components and selectcomponent in lime over them. selectedMeshComponents is used without
        /// a null check.
        /// </summary>
        private void DrawMeshComponentsBoxes()
        {
            if (meshComponents != null)
            {
                foreach (var c in meshComponents)
                {
                    DrawProxy3D(c.boundingBox, System.Drawing.Color.CornflowerBlue, 1.0f);
                }
            }

            foreach (var c in selectedMeshComponents)
            {
                DrawProxy3D(c.boundingBox, System.Drawing.Color.Lime, 1.0f);
            }

            if (selectcomponent != null)
            {
                DrawProxy3D(selectcomponent.boundingBox, System.Drawing.Color.Lime, 1.0f);
            }
        }

        /// <summary>
        /// Draws graph nodes as red 10-pixel points and edges as yellow 2-pixel lines in the
        /// current 3D transform, turning lighting off for the pass and back on afterward.
        /// </summary>
        private void DrawComponentGraphFlat()
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glColor3ub(255, 0, 0);
            Gl.glPointSize(10);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (var c in componentGraph.nodes)
            {
                Gl.glVertex3d(c.pos.x, c.pos.y, c.pos.z);
            }
            Gl.glEnd();
            Gl.glPointSize(1);

            Gl.glLineWidth(2);
            Gl.glColor3ub(255, 255, 0);
            Gl.glBegin(Gl.GL_LINES);
            foreach (var edge in componentGraph.edges)
            {
                Gl.glVertex3d(edge.start.pos.x, edge.start.pos.y, edge.start.pos.z);
                Gl.glVertex3d(edge.end.pos.x, edge.end.pos.y, edge.end.pos.z);
            }
            Gl.glEnd();
            Gl.glLineWidth(1);
            Gl.glEnable(Gl.GL_LIGHTING);

        }

        /// <summary>
        /// Draws a small sphere for each node and an arrow from each edge's start toward its end.
        /// When edge.directional is false, a second arrow points back from the end, so such edges
        /// show two arrows.
        /// </summary>
        private void DrawComponentGraph()
        {
            foreach (var node in componentGraph.nodes)
            {
                RenderSolidSphere(node.pos, 0.002, System.Drawing.Color.Lime);
            }

            foreach (var edge in componentGraph.edges)
            {
                Render3dArrow(edge.start.pos, (edge.end.pos - edge.start.pos).Normalize(), System.Drawing.Color.Gold);
                if (!edge.directional)
                {
                    Render3dArrow(edge.end.pos, (edge.start.pos - edge.end.pos).Normalize(), System.Drawing.Color.Gold);
                }
            }
        }

        /// <summary>
        /// Draws a sky-blue joint sphere at p, a shaft of length 0.2 along dir and a cone head of
        /// length 0.1 starting at the shaft's tip. dir should be unit length, because p1 is p + dir
        /// × arrowLen and callers pass normalized vectors.
        /// </summary>
        private void Render3dArrow(Vector3d p, Vector3d dir, System.Drawing.Color c)
        {
            double arrowLen = 0.2;
            double arrowWidth = arrowLen / 2;
            Vector3d p1 = p + dir * arrowLen;
            double lineWidth = 0.009;
            double arrw = lineWidth * 2;
            // GLU cylinders are built along +z, so the shape is turned by the angle between z and
            // dir about z × dir = (-dir.y, dir.x, 0). For dir = (1,0,0) that is 90° about +y,
            // which maps +z onto +x.
            double angle = Math.Acos((dir.z) / dir.Length()) * 180 / Math.PI;

            // One quadric is reused for the sphere, shaft and head, and deleted at the end so each
            // call frees what it creates.
            Glu.GLUquadric gq = Glu.gluNewQuadric();
            System.Drawing.Color jointColor = Color.SkyBlue;
            Gl.glColor3ub(jointColor.R, jointColor.G, jointColor.B);
            Gl.glPushMatrix();
            Gl.glTranslated(p.x, p.y, p.z);
            Glu.gluSphere(gq, arrw, 40, 40);
            Gl.glPopMatrix();
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPushMatrix();
            Gl.glTranslated(p.x, p.y, p.z);
            Gl.glRotated(angle, -dir.y, dir.x, 0);
            Glu.gluCylinder(gq, lineWidth, lineWidth, arrowLen, 40, 40);
            Gl.glPopMatrix();

            Gl.glPushMatrix();
            Gl.glTranslated(p1.x, p1.y, p1.z);
            Gl.glRotated(angle, -dir.y, dir.x, 0);
            Glu.gluCylinder(gq, arrw, 0.0001, arrowWidth, 40, 40);
            Gl.glPopMatrix();

            Glu.gluDeleteQuadric(gq);
        }

        /// <summary>
        /// Creates and deletes its own quadric on every call, so it holds no GL object between
        /// frames.
        /// </summary>
        private void RenderSolidSphere(Vector3d p, double radius, System.Drawing.Color c)
        {

            Glu.GLUquadric gq = Glu.gluNewQuadric();
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPushMatrix();
            Gl.glTranslated(p.x, p.y, p.z);
            Glu.gluSphere(gq, radius, 30, 30);
            Gl.glPopMatrix();

            Glu.gluDeleteQuadric(gq);
        }

        /// <summary>
        /// Draws the centre of every contact slot of spatialgraphs[graphindex] as a 5-pixel point.
        /// The local currgraph hides the field of the same name, so the graph chosen by
        /// SetCurrentGraph is not used here.
        /// </summary>
        private void DrawSlotsCenters(int graphindex)
        {
            if (spatialgraphs == null) return;
            // A new Random is created on every call, so slot colours change from frame to frame.
            // Next(0, 255) gives 0–254 per channel.
            Random random = new Random();

            Gl.glPointSize(5);
            Gl.glBegin(Gl.GL_POINTS);

            ComponentGraph currgraph = spatialgraphs[graphindex];
            foreach (ComponentGraphNode node in currgraph.nodes)
            {
                foreach (Slot s in node.contactSlots)
                {
                    Color c = Color.FromArgb(random.Next(0, 255), random.Next(0, 255), random.Next(0, 255));
                    Gl.glColor3ub(c.R, c.G, c.B);
                    Gl.glVertex3d(s.center.x, s.center.y, s.center.z);
                }
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Merges the given components into one, removes the originals, appends the merged
        /// component at the end of meshComponents, makes it the only selection, and reindexes the
        /// list. Components that came after a removed one shift down by one index. An empty list
        /// returns null and changes nothing.
        /// </summary>
        public MeshComponent GroupComponents(List<MeshComponent> components)
        {
            if (components.Count < 1) return null;
            var newComponent = MergeComponents(components);

            foreach (var c in components)
            {
                meshComponents.Remove(c);
            }

            meshComponents.Add(newComponent);

            selectedMeshComponents.Clear();
            selectedMeshComponents.Add(newComponent);

            AssignMeshComponnetIndex(meshComponents);

            return newComponent;
        }


        /// <summary>
        /// Shows a name dialog and, only when the user confirms with OK, gives every listed
        /// component the entered name. An empty list returns before the dialog is shown.
        /// </summary>
        public void TagComponents(List<MeshComponent> components)
        {
            if (components.Count < 1) return;
            var saveOption = new ComponentSaveOptions();
            var form = new FormInput(saveOption);
            if (form.ShowDialog() == DialogResult.OK)
            {
                foreach (var c in components)
                {
                    c.name = saveOption.ComponentName;
                }
            }
        }


    }
}
