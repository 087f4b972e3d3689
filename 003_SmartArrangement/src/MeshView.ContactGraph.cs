/*
 * Draws 2D embeddings and graphs in window pixel space, splits a mesh into connected components,
 * merges components that share coincident vertices, and links touching components into a contact
 * graph. The components are split by a breadth-first flood fill over vertex adjacency. Merging and
 * contact finding both work on the shared meshComponents list, and GroupComponents removes the
 * merged parts and appends the result to that list, so list positions change after each merge. The
 * contact builders sample points on every component, record adjacencies on the MeshComponent
 * objects, and then turn them into componentGraph edges. That last step indexes
 * componentGraph.nodes by each component's componentIndex, so the components must exist and be
 * indexed before either builder runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using MyGeometry;
using Tao.OpenGl;
using Tao.Platform.Windows;
using Accord.MachineLearning;
using Accord.Math;

namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Draws every embedding point as a dot, then draws larger blue dots over the current PA,
        /// SPA and PA pair, with the SPA's compatible triplets in purple. Nothing is drawn at all
        /// while embeddingPoints is null, even if a selection is set.
        /// </summary>
        private void DrawEmbeddingPoints(Color c, float width)
        {
            if (embeddingPoints == null) return;

            // Saves both matrices and sets an orthographic projection from 0..Width and 0..Height,
            // so vertices are window pixels with the origin at the bottom left. Each push here is
            // matched by a pop at the end, so any new early exit after this point must pop both
            // stacks too.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Glu.gluOrtho2D(0, Width, 0, Height);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);
            // With culling, depth test and lighting off, the dots lie flat over the 3D scene in
            // the exact glColor, and whatever is drawn later covers what was drawn earlier.
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPointSize(width);

            Gl.glBegin(Gl.GL_POINTS);
            foreach (Vector2d v2d in embeddingPoints)
            {
                Gl.glVertex2d(v2d.x, v2d.y);
                Gl.glVertex2d(v2d.x, v2d.y);
            }
            Gl.glEnd();

            Color dcolor = Color.Salmon;
            // The highlights are drawn after the base dots and two pixels larger, so each selected
            // point shows as a ring of the highlight color around its own dot.
            if (currPA != null)
            {
                dcolor = Color.Blue;
                Gl.glColor3ub(dcolor.R, dcolor.G, dcolor.B);
                Gl.glPointSize(width + 2);
                Gl.glBegin(Gl.GL_POINTS);
                Gl.glVertex2d(currPA.embeddingPoint.x, currPA.embeddingPoint.y);
                Gl.glEnd();
            }

            if (currSPA != null)
            {
                dcolor = Color.Blue;
                Gl.glColor3ub(dcolor.R, dcolor.G, dcolor.B);
                Gl.glPointSize(width + 2);
                Gl.glBegin(Gl.GL_POINTS);
                Gl.glVertex2d(currSPA.embeddingPoint.x, currSPA.embeddingPoint.y);
                Gl.glEnd();

                // Triplets are drawn after the SPA's own blue dot and at the same size, so a
                // triplet lying on the same spot hides it.
                if (currSPA.compatibleTriplets != null)
                {
                    dcolor = Color.Purple;
                    Gl.glColor3ub(dcolor.R, dcolor.G, dcolor.B);
                    Gl.glPointSize(width + 2);
                    Gl.glBegin(Gl.GL_POINTS);
                    foreach (SPA spa in currSPA.compatibleTriplets)
                        Gl.glVertex2d(spa.embeddingPoint.x, spa.embeddingPoint.y);
                    Gl.glEnd();
                }
            }

            if (currPAPair != null)
            {
                dcolor = Color.Blue;
                Gl.glColor3ub(dcolor.R, dcolor.G, dcolor.B);
                Gl.glPointSize(width + 2);
                Gl.glBegin(Gl.GL_POINTS);
                Gl.glVertex2d(currPAPair.embeddingPoint.x, currPAPair.embeddingPoint.y);
                Gl.glEnd();
            }

            // Puts back the line width, point size, smoothing, culling and depth test that the 3D
            // passes expect.
            Gl.glLineWidth(1);
            Gl.glPointSize(1);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            // Pops in the order the matrices were pushed and leaves the matrix mode at
            // GL_MODELVIEW.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Uses the same pixel-space setup as DrawEmbeddingPoints, but takes its base dots from the
        /// SPAs and PAs of every graph in currGraphs2Process instead of embeddingPoints. It still
        /// draws nothing while embeddingPoints is null.
        /// </summary>
        private void DrawSPAEmbeddingPoints(Color c, float width)
        {
            if (embeddingPoints == null) return;

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Glu.gluOrtho2D(0, Width, 0, Height);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            foreach (ComponentGraph g in currGraphs2Process)
            {
                // Every graph uses the same dark gray, so base dots from different graphs look
                // alike and only the highlights stand out.
                Color tc = Color.FromArgb(64, 64, 64);

                if (g.allSPAs != null)
                {
                    Gl.glColor3ub(tc.R, tc.G, tc.B);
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
                    Gl.glColor3ub(tc.R, tc.G, tc.B);
                    Gl.glPointSize(width + 1);
                    Gl.glBegin(Gl.GL_POINTS);
                    foreach (PA pa in g.allPAs)
                    {
                        Gl.glVertex2d(pa.embeddingPoint.x, pa.embeddingPoint.y);
                    }
                    Gl.glEnd();
                }
            }

            // These are the same highlights as in DrawEmbeddingPoints, without the PA pair.
            Color dcolor = Color.Salmon;
            if (currPA != null)
            {
                dcolor = Color.Blue;
                Gl.glColor3ub(dcolor.R, dcolor.G, dcolor.B);
                Gl.glPointSize(width + 2);
                Gl.glBegin(Gl.GL_POINTS);
                Gl.glVertex2d(currPA.embeddingPoint.x, currPA.embeddingPoint.y);
                Gl.glEnd();
            }

            if (currSPA != null)
            {
                dcolor = Color.Blue;
                Gl.glColor3ub(dcolor.R, dcolor.G, dcolor.B);
                Gl.glPointSize(width + 2);
                Gl.glBegin(Gl.GL_POINTS);
                Gl.glVertex2d(currSPA.embeddingPoint.x, currSPA.embeddingPoint.y);
                Gl.glEnd();

                if (currSPA.compatibleTriplets != null)
                {
                    dcolor = Color.Purple;
                    Gl.glColor3ub(dcolor.R, dcolor.G, dcolor.B);
                    Gl.glPointSize(width + 2);
                    Gl.glBegin(Gl.GL_POINTS);
                    foreach (SPA spa in currSPA.compatibleTriplets)
                        Gl.glVertex2d(spa.embeddingPoint.x, spa.embeddingPoint.y);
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
        /// Draws the points as one connected polyline in list order, then puts a dot on each
        /// vertex, in window pixels. A single point makes a strip with no segment, but its dot is
        /// still drawn.
        /// </summary>
        private void DrawPoints2D(List<Vector2d> points, Color c, float width)
        {
            if (points == null || points.Count < 1) return;

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Glu.gluOrtho2D(0, Width, 0, Height);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(width);
            // Smoothing is turned on only for the strip and turned off again after the dots.
            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            Gl.glBegin(Gl.GL_LINE_STRIP);
            foreach (Vector2d v2d in points)
            {
                Vector2d p1 = v2d;
                Gl.glVertex2d(p1.x, p1.y);
            }
            Gl.glEnd();

            Gl.glPointSize(width);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (Vector2d v2d in points)
            {
                Vector2d p1 = v2d;
                Gl.glVertex2d(p1.x, p1.y);
            }
            Gl.glEnd();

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
        /// Draws the visualization graph in pixel space: edges as 2-pixel smoothed lines, then
        /// nodes as 15-pixel round dots, then the selected node. This order lets the nodes cover
        /// the ends of the edges and the selection sit on top of its node.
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

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH, Gl.GL_DONT_CARE);

            Gl.glLineWidth(2);

            Gl.glBegin(Gl.GL_LINES);
            foreach (VisGraphEdge gray_edge in g.edges)
            {
                // The same gray byte goes to all three channels, and it is set before both
                // endpoints, so each edge is one flat shade of gray.
                Gl.glColor3ub(gray_edge.gray, gray_edge.gray, gray_edge.gray);
                Gl.glVertex2d(gray_edge.start.pos.x, gray_edge.start.pos.y); // start point
                Gl.glVertex2d(gray_edge.end.pos.x, gray_edge.end.pos.y); // end point
            }
            Gl.glEnd();

            Gl.glLineWidth(1);

            // drawing nodes as points
            Gl.glEnable(Gl.GL_POINT_SMOOTH);
            Gl.glHint(Gl.GL_POINT_SMOOTH, Gl.GL_DONT_CARE);

            // sz is the half-width of the selection square. At 4 the square is 8 pixels wide,
            // smaller than the 15-pixel node dot, so it shows as a green square inside the node.
            double sz = 4.0f; // half of point size
            Gl.glPointSize(15);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (VisGraphNode node in g.nodes)
            {
                Gl.glColor3ub(node.color.R, node.color.G, node.color.B);                
                Gl.glVertex2d(node.pos.x, node.pos.y);
            }
            Gl.glEnd();
            Gl.glPointSize(1);

            // drawing a selected point           
            if (currSelectedVisNode != null)
            {
                Gl.glColor3ub((byte)0, (byte)128, (byte)0);
                Gl.glRectd(currSelectedVisNode.pos.x - sz, currSelectedVisNode.pos.y - sz,
                    currSelectedVisNode.pos.x + sz, currSelectedVisNode.pos.y + sz);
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
        /// Makes spatialgraphs[gindex] the current graph and loads its component lists into the
        /// view; gindex must be a valid index into spatialgraphs.
        /// </summary>
        public void SetCurrentGraph()
        {
            currgraph = spatialgraphs[gindex];
            meshComponents = currgraph.meshComponents;
            metaComponents = currgraph.metaComponents;
        }

        /// <summary>
        /// Finds connected components by breadth-first search over vertex adjacency. Each vertex
        /// not yet visited starts a new search, the faces of the reached vertices become the
        /// component's faces, and their positions are copied out. For example, two separate
        /// triangles on vertices 0–2 and 3–5 give two components [0,1,2] and [3,4,5].
        /// </summary>
        public List<MeshComponent> DividMeshIntoCompnents(Mesh m)
        {
            List<MeshComponent> components = new List<MeshComponent>();
            Mesh mesh = m;

            int nvtx = mesh.VertexCount;
            bool[] processed = new bool[nvtx];
            double[] vtx = mesh.VertexPos;
            for (int i = 0; i < nvtx; i++)
            {
                if (!processed[i])
                {
                    // The seed is marked before the search starts, so a neighbor can't enqueue it
                    // a second time.
                    processed[i] = true;
                    List<int> vIdx = new List<int>();
                    Queue<int> Q = new Queue<int>();
                    Q.Enqueue(i);


                    while (Q.Count > 0)
                    {
                        int vid = Q.Dequeue();
                        vIdx.Add(vid);

                        foreach (int neiid in mesh.AdjVV[vid])
                        {
                            int nei_vid = neiid;
                            if (!processed[nei_vid])
                            {
                                // Vertices are marked when they are enqueued rather than when they
                                // are dequeued, so each vertex enters the queue only once even if
                                // several neighbors reach it.
                                processed[nei_vid] = true;
                                Q.Enqueue(nei_vid);
                            }
                        }
                    }

                    // A face touches up to three of the component's vertices, so a set keeps each
                    // face once.
                    Set<int> faceIdx = new Set<int>();
                    foreach (int nvid in vIdx)
                    {
                        int vid = nvid;
                        foreach (int nfid in mesh.AdjVF[vid])
                        {
                            int fid = nfid;
                            faceIdx.Add(fid);
                        }
                    }

                    List<double> vpos = new List<double>();
                    foreach (int vid in vIdx)
                    {
                        // VertexPos is flat xyz, so vertex v sits at entries 3v, 3v+1 and 3v+2;
                        // for example vertex 4 reads entries 12, 13 and 14.
                        int idx = vid * 3;
                        vpos.Add(vtx[idx]);
                        vpos.Add(vtx[idx + 1]);
                        vpos.Add(vtx[idx + 2]);
                    }

                    // vpos follows the breadth-first order of vIdx, so position triplet k belongs
                    // to vertex vIdx[k].
                    MeshComponent component = new MeshComponent(vIdx.ToArray(), vpos.ToArray(), faceIdx.ToArray());
                    component.CreateMesh(m);
                    component.FindBoundingBox();

                    components.Add(component);
                }
            }

            // Indices are assigned only once the full list exists, before colors and neighbor
            // group indices are set up.
            AssignMeshComponnetIndex(components);

            // set components color
            AssignMeshComponnetColor(components);

            //find neighboring group indices
            foreach (MeshComponent mc in components)
            {
                mc.InitComponentGroupIndices();
            }

            return components;
        }

        /// <summary>
        /// Merges pairs of components that have a vertex at the same position, one pair per pass,
        /// until a pass finds no such pair. For example, with components A, B and C where A and B
        /// share a coincident vertex, the first pass merges A and B into AB at the end of the list,
        /// and the second pass finds nothing and stops.
        /// </summary>
        public void MergeCoherentPatches()
        {
            if (meshRecord.Mesh == null ||
                meshComponents == null) return;

            Mesh mesh = meshRecord.Mesh;

            // vertex positions
            double[,] vertices = new double[mesh.VertexCount, 3];
            // ALGLIB takes its points as a rows-by-columns array, so the flat xyz positions are
            // copied into one row per vertex.
            int vIdx = 0, idx = 0;
            while (vIdx < mesh.VertexCount)
            {
                vertices[vIdx, 0] = mesh.VertexPos[idx];
                vertices[vIdx, 1] = mesh.VertexPos[idx + 1];
                vertices[vIdx, 2] = mesh.VertexPos[idx + 2];

                vIdx++;
                idx += 3;
            }

            // dummy index
            int[] index = new int[mesh.VertexCount];
            for (vIdx = 0; vIdx < mesh.VertexCount; vIdx++)
                index[vIdx] = vIdx;

            // Under ALGLIB's argument order for kdtreebuildtagged, these three values are the
            // point dimension, the number of extra columns and the norm type. The tree therefore
            // holds 3D points with no extra values and measures Euclidean (type 2) distance.
            int nfeatures = 3;
            int nx = 0; // pure clustering
            int ny = 2; // 
            alglib.kdtree kd_tree;
            double[,] points = new double[0, 0];
            int[] tags = new int[0];

            Program.OutputText("building kd tree ... ", true); // PROGRESS
            alglib.kdtreebuildtagged(vertices, index, nfeatures, nx, ny, out kd_tree);
            Program.OutputText("looking for coherent patches ... ", true);

            while (true)
            {
                // attach tag to component
                int[] tags_cmp = new int[mesh.VertexCount];
                int tag = 0;
                foreach (MeshComponent component in meshComponents)
                {
                    foreach (int v in component.vertexIndex)
                    {
                        vIdx = v;
                        tags_cmp[vIdx] = tag;
                    }
                    tag++;
                }


                MeshComponent comp1 = null;
                MeshComponent comp2 = null;
                // The query point itself comes back among the five neighbors, and the
                // same-component check skips it along with any other hits from its own component.
                int nNearestNeighbors = 5;

                // duplicated components == components sharing coherent vertices
                foreach (MeshComponent c1 in meshComponents)
                {
                    MeshComponent component = c1;
                    bool found = false;

                    foreach (int v in component.vertexIndex)
                    {
                        vIdx = v;
                        double[] vtx = new double[] { mesh.VertexPos[vIdx * 3], 
                                                        mesh.VertexPos[vIdx * 3 + 1], 
                                                        mesh.VertexPos[vIdx * 3 + 2] };

                        // Passing true for self-match keeps the query vertex in the results, at
                        // distance zero.
                        int qResult = alglib.kdtreequeryknn(kd_tree, vtx, nNearestNeighbors, true);
                        // points holds the neighbor coordinates and tags holds their vertex
                        // indices, in the same order.
                        alglib.kdtreequeryresultsx(kd_tree, ref points);
                        alglib.kdtreequeryresultstags(kd_tree, ref tags);

                        for (int i = 0; i < nNearestNeighbors; i++)
                        {
                            // Goes from neighbor tag to vertex index to component position, and
                            // then to the component itself.
                            MeshComponent cn = meshComponents[tags_cmp[tags[i]]]; // compare component 
                            if (cn == component)
                                continue;

                            double dx = points[i, 0] - vtx[0];
                            double dy = points[i, 1] - vtx[1];
                            double dz = points[i, 2] - vtx[2];
                            double dxyz = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                            // Below 1e-6 the two vertices count as the same point; for example
                            // (0,0,0) and (0,0,5e-7) are 5e-7 apart, which merges their
                            // components.
                            if (dxyz < 0.000001)
                            {
                                comp1 = component;
                                comp2 = cn;
                                found = true;
                                break;
                            }
                        }

                        // Leaves all three loops as soon as one pair is found, because merging
                        // changes the list, and the tags must be rebuilt before the next search.
                        if (found)
                            break;
                    }

                    if (found)
                        break;
                }

                // When no coincident pair is left, the loop ends.
                if (comp1 != null && comp2 != null)
                {
                    var pairComps = new List<MeshComponent>();
                    pairComps.Add(comp1);
                    pairComps.Add(comp2);
                    GroupComponents(pairComps);
                }
                else
                    break;
            }

            Program.OutputText("done ... # components = " + meshComponents.Count, true); // PROGRESS
        }

        /// <summary>
        /// Calls LoadMeshComponentsforGraph for each graph in turn; a null list does nothing.
        /// </summary>
        public void LoadOriginalMeshComponents(List<ComponentGraph> graphs)
        {
            if (graphs == null) return;
            foreach (ComponentGraph cg in graphs)
            {
                LoadMeshComponentsforGraph(cg);
            }
        }

        /// <summary>
        /// Builds contacts with a kd-tree. It samples points on each component, adds the
        /// component's vertices, and then runs a radius search for every point. Each hit that
        /// belongs to a different component links the two components both ways and records the
        /// query point as a contact. Unlike BuildContactGraph, one point can link its component to
        /// every other component within range.
        /// </summary>
        public void BuildContactGraph_KDTree()
        {
            if (meshComponents == null) return;

            Mesh mesh = meshRecord.Mesh;
            double ttarea = mesh.ComputeFaceArea();
            int numOfPointSamples = 1000; // total number of points to be sampled, spread by area

            // sample each components
            Program.OutputText("sampling parts ... ", true); // PROGRESS
            // points per patch
            List<List<Vector3d>> patchpoints = new List<List<Vector3d>>();
            List<Vector3d> allpoints = new List<Vector3d>();
            List<int> patchtag = new List<int>();
            int tag = 0;
            foreach (MeshComponent m in meshComponents)
            {
                MeshComponent component = m;
                if (component.mesh == null)
                    component.CreateMesh(mesh);
                Vector3d scale = component.boundingBox.scale;

                double partarea = component.mesh.ComputeFaceArea();
                double ratio = partarea / ttarea;
                // Samples are shared out by area and then truncated. A part with 2 of 10 area
                // units gets (int)(0.2·1000) = 200 points, and a part under 1/1000 of the total
                // area gets none.
                int psize = (int)(ratio * numOfPointSamples); // number of points to be sampled

                SurfaceSampler ssampler = new SurfaceSampler(component.mesh);
                List<Vector3d> points = ssampler.GetUniformSampling(psize);

                // Adding the component's own vertices means even a part with no surface samples
                // still has points to test for contact.
                for (int vIdx = 0; vIdx < component.mesh.VertexCount; vIdx++)
                {
                    // add points in mesh components to sample distances
                    points.Add(new Vector3d(component.mesh.VertexPos, vIdx * 3));
                }

                allpoints.AddRange(points);

                patchpoints.Add(points);
                // patchtag runs parallel to allpoints: entry k is the position in meshComponents
                // of the component that point k came from, which the query results later use to
                // find that component.
                for (int i = 0; i < points.Count; i++)
                    patchtag.Add(tag);
                tag++;
            } // end of for
            // This holds all the samples only until the contact search below replaces it with the
            // contact points.
            samplepoints = allpoints;

            //check whethe two components are in contact, if it is, add the edge to the contact set
            //I use a kd-tree to accelerate the proccesing, the nfeature = 3 and nx=0, ny=2
            // for ALGLIB library -- need to transform
            int nallpts = allpoints.Count;
            double[,] points_in_kd_2 = new double[nallpts, 3];
            for (int i = 0; i < nallpts; i++)
            {
                points_in_kd_2[i, 0] = allpoints[i].x;
                points_in_kd_2[i, 1] = allpoints[i].y;
                points_in_kd_2[i, 2] = allpoints[i].z;
            }
            int nfeatures2 = 3; // dimension
            int nx2 = 0; // pure clustering
            int ny2 = 2; // 
            alglib.kdtree kd_tree2;
            double[,] points2 = new double[0, 0];
            int[] tags2 = new int[0];

            // build kd-tree
            Program.OutputText("building kd tree for sampled points ... ", true); // PROGRESS
            // The argument order is the same as in MergeCoherentPatches: 3D points, no extra
            // columns, Euclidean norm, each tagged with its component position.
            alglib.kdtreebuildtagged(points_in_kd_2, patchtag.ToArray(), nfeatures2, nx2, ny2, out kd_tree2);

            List<Vector3d> finalContact = new List<Vector3d>();

            Program.OutputText("build contacts ... ", true); // PROGRESS
            double threshold = opt.ContactDistanceThreshold;
            for (int i = 0; i < meshComponents.Count;i++)
            {
                MeshComponent c1 = meshComponents[i];
                foreach (Vector3d p in patchpoints[i])
                {
                    // Returns how many tree points lie within the threshold of p. The results
                    // include p itself and other points of the same component, which the c2 != c1
                    // check filters out.
                    int qResult = alglib.kdtreequeryrnn(kd_tree2, p.ToArray(), threshold, true);
                    alglib.kdtreequeryresultsx(kd_tree2, ref points2);
                    alglib.kdtreequeryresultstags(kd_tree2, ref tags2);
                    for (int j = 0; j < qResult; j++)
                    {
                        MeshComponent c2 = meshComponents[tags2[j]]; // compare component
                        if (c2 != c1)
                        {
                            // A point is added once for each hit in another component, so
                            // finalContact can hold the same point several times.
                            finalContact.Add(p);
                            c1.AddAdjComponent(c2);
                            c2.AddAdjComponent(c1);
                        }
                    }
                }
            }
            samplepoints = finalContact;

            Program.OutputText(" -- creating contact graph ...", true); // PROGRESS

            CreateComponentGraph();
            // Each adjacency becomes a contact edge between the graph nodes at the two
            // componentIndex values. Because adjacency is recorded both ways, every touching pair
            // is visited from each side, and the Contains check adds an edge only if no existing
            // edge compares equal to it.
            foreach (MeshComponent cmp in meshComponents)
            {
                if (cmp.adjComponents == null) continue;

                int idx = cmp.componentIndex;
                foreach (MeshComponent adj in cmp.adjComponents)
                {
                    int adj_idx = adj.componentIndex;
                    ComponentGraphEdge e = new ComponentGraphEdge(componentGraph.nodes[idx], componentGraph.nodes[adj_idx], false);
                    e.type = ComponentEdgeType.Contact;
                    if (!componentGraph.edges.Contains(e))
                        componentGraph.edges.Add(e);
                }
            }
        }

        /// <summary>
        /// Finds contacts by brute force. For each sampled point it scans the points of every other
        /// component and links the point's component only to the one with the nearest point under
        /// the threshold. For example, with a threshold of 0.05, a point that is 0.01 from part 1
        /// and 0.02 from part 2 links only to part 1. The cost grows with the square of the total
        /// point count.
        /// </summary>
        public void BuildContactGraph()
        {
            if (meshComponents == null) return;

            Mesh mesh = meshRecord.Mesh;
            double ttarea = mesh.ComputeFaceArea();
            int numOfPointSamples = 1000; // total number of points to be sampled, spread by area

            // sample each components
            Program.OutputText("sampling parts ... ", true); // PROGRESS
            // points per patch
            List<List<Vector3d>> patchpoints = new List<List<Vector3d>>();
            List<int> patchtag = new List<int>();
            int tag = 0;
            foreach (MeshComponent m in meshComponents)
            {
                MeshComponent component = m;
                if (component.mesh == null)
                    component.CreateMesh(mesh);
                Vector3d scale = component.boundingBox.scale;

                double partarea = component.mesh.ComputeFaceArea();
                double ratio = partarea / ttarea;
                // This is the same area-based truncation as in the kd-tree version, and vertices
                // are appended after the samples for the same reason.
                int psize = (int)(ratio * numOfPointSamples); // number of points to be sampled

                SurfaceSampler ssampler = new SurfaceSampler(component.mesh);
                List<Vector3d> points = ssampler.GetUniformSampling(psize);

                for (int vIdx = 0; vIdx < component.mesh.VertexCount; vIdx++)
                {
                    // add points in mesh components to sample distances
                    points.Add(new Vector3d(component.mesh.VertexPos, vIdx * 3));
                }

                patchpoints.Add(points);
                for (int i = 0; i < points.Count; i++)
                    patchtag.Add(tag);
                tag++;
            } // end of for

            // check contact using distance
            List<Vector3d> finalContact = new List<Vector3d>();
            int nComponents = patchpoints.Count;
            Program.OutputText("find contacts ... ", true); // PROGRESS
            double threshold = opt.ContactDistanceThreshold;
            // from nComponents, find nearest point for each point in each component
            for (int i = 0; i < nComponents; i++)
            {
                foreach (Vector3d p in patchpoints[i])
                {
                    double minD = double.MaxValue;
                    int minPatch = -1;
                    for (int j = 0; j < nComponents; j++)
                    {
                        if (j == i) continue;

                        foreach (Vector3d q in patchpoints[j])
                        {
                            double d = (q - p).Length();
                            // A candidate must be both nearer than the best so far and under the
                            // threshold, so minPatch stays -1 when no other component is close
                            // enough.
                            if (d < minD && d < threshold)
                            {
                                minD = d;
                                minPatch = j;
                            }
                        }
                    }
                    if (minPatch == -1) continue;

                    finalContact.Add(p);
                    MeshComponent c1 = meshComponents[i];
                    MeshComponent c2 = meshComponents[minPatch];
                    c1.AddAdjComponent(c2);
                    c2.AddAdjComponent(c1);
                }
            }
            // After this, samplepoints holds one entry per point that found a contact, in the same
            // form as in the kd-tree version.
            samplepoints = finalContact;

            Program.OutputText(" -- creating contact graph ...", true); // PROGRESS

            CreateComponentGraph();
            foreach (MeshComponent cmp in meshComponents)
            {
                if (cmp.adjComponents == null) continue;

                int idx = cmp.componentIndex;
                foreach (MeshComponent adj in cmp.adjComponents)
                {
                    int adj_idx = adj.componentIndex;
                    ComponentGraphEdge e = new ComponentGraphEdge(componentGraph.nodes[idx], componentGraph.nodes[adj_idx], false);
                    e.type = ComponentEdgeType.Contact;
                    if (!componentGraph.edges.Contains(e))
                        componentGraph.edges.Add(e);
                }
            }
        }

        #region Rendering helpers
        /// <summary>
        /// Outlines every component's bounding box in CornflowerBlue, then the selected components
        /// and selectcomponent in Lime. The selection is drawn even when meshComponents is null.
        /// </summary>
        private void DrawMeshComponentsBoxes()
        {
            if (meshComponents != null)
            {
                foreach (MeshComponent c in meshComponents)
                {
                    MeshComponent component = c;
                    DrawProxy3D(component.boundingBox, Color.CornflowerBlue, 1.0f);
                }
            }

            foreach (MeshComponent c in selectedMeshComponents)
            {
                MeshComponent component = c;
                DrawProxy3D(component.boundingBox, Color.Lime, 1.0f);
            }

            if (selectcomponent != null)
            {
                DrawProxy3D(selectcomponent.boundingBox, Color.Lime, 1.0f);
            }
        }

        /// <summary>
        /// Draws the component graph in world space as red points of size 10 and yellow lines of
        /// width 2. Lighting is off while drawing and is turned back on afterwards.
        /// </summary>
        private void DrawComponentGraphFlat()
        {
            // nodes in the component graph
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glColor3ub((byte)255, (byte)0, (byte)0);
            Gl.glPointSize(10);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (ComponentGraphNode node in componentGraph.nodes)
            {
                Gl.glVertex3d(node.pos.x, node.pos.y, node.pos.z);
            }
            Gl.glEnd();
            Gl.glPointSize(1);

            // edges in the component graph
            Gl.glLineWidth(2);
            Gl.glColor3ub((byte)255, (byte)255, (byte)0);
            Gl.glBegin(Gl.GL_LINES);
            foreach (ComponentGraphEdge edge in componentGraph.edges)
            {
                Gl.glVertex3d(edge.start.pos.x, edge.start.pos.y, edge.start.pos.z);
                Gl.glVertex3d(edge.end.pos.x, edge.end.pos.y, edge.end.pos.z);
            }
            Gl.glEnd();
            Gl.glLineWidth(1);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws each node as a small Lime sphere and each edge as an arrow from start toward end.
        /// Edges that are not directional get a second arrow from end toward start, so they show
        /// arrows both ways. The arrows have a fixed length whatever the distance between the
        /// nodes.
        /// </summary>
        private void DrawComponentGraph()
        {
            // nodes in the component graph
            foreach (ComponentGraphNode node in componentGraph.nodes)
            {
                RenderSolidSphere(node.pos, 0.002, Color.Lime);
            }

            // edges in the component graph
            foreach (ComponentGraphEdge edge in componentGraph.edges)
            {
                Render3dArrow(edge.start.pos, (edge.end.pos - edge.start.pos).Normalize(), Color.Gold);

                if (!edge.directional)
                {
                    Render3dArrow(edge.end.pos, (edge.start.pos - edge.end.pos).Normalize(), Color.Gold);
                }
            }
        }

        /// <summary>
        /// Draws a SkyBlue sphere at p, a stick of length 0.2 along dir, and a cone of length 0.1
        /// from the stick's end. dir should be a unit vector, since the cone's base point q is p +
        /// dir·0.2.
        /// </summary>
        private void Render3dArrow(Vector3d p, Vector3d dir, Color c)
        {
            double length = 0.2;    // length of the arrow stick
            double rad = length / 2; // length of the arrow head
            Vector3d q = p + dir * length; // center of the arrow head

            double edgeRad = 0.009; // radius of the arrow stick
            double vertexRad = edgeRad * 2; // radius of the sphers between arrows

            // GLU cylinders run along +z, so the model is turned by the angle between +z and dir
            // about the axis z × dir = (-dir.y, dir.x, 0). For example, dir = (1,0,0) gives 90°
            // about (0,1,0), which turns +z onto +x.
            double angle = Math.Acos(dir.z / dir.Length()) * 180 / Math.PI;

            // A quadric is created and deleted on every call, so no GLU state is kept between
            // arrows.
            Glu.GLUquadric quad = Glu.gluNewQuadric();

            // vertex
            Color blue = Color.SkyBlue;
            Gl.glColor3ub(blue.R, blue.G, blue.B);
            Gl.glPushMatrix();
            Gl.glTranslated(p.x, p.y, p.z);
            Glu.gluSphere(quad, vertexRad, 40, 40);
            Gl.glPopMatrix();

            // arrow line
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPushMatrix();
            Gl.glTranslated(p.x, p.y, p.z);
            Gl.glRotated(angle, -dir.y, dir.x, 0);
            Glu.gluCylinder(quad, edgeRad, edgeRad, length, 40, 40);
            Gl.glPopMatrix();

            // arrow head
            Gl.glPushMatrix();
            Gl.glTranslated(q.x, q.y, q.z);
            Gl.glRotated(angle, -dir.y, dir.x, 0);
            // The cone's base is as wide as the sphere, 0.018, and it narrows to 0.0001 rather
            // than to a point.
            Glu.gluCylinder(quad, vertexRad, 0.0001, rad, 40, 40);
            Gl.glPopMatrix();

            Glu.gluDeleteQuadric(quad);
        }

        /// <summary>
        /// Draws a sphere of the given radius and color at p, using 30 slices and 30 stacks, with a
        /// quadric that lives only for this call.
        /// </summary>
        private void RenderSolidSphere(Vector3d p, double radius, Color c)
        {
            Glu.GLUquadric quad = Glu.gluNewQuadric();

            Gl.glColor3ub(c.R, c.G, c.B);

            Gl.glPushMatrix();
            Gl.glTranslated(p.x, p.y, p.z);
            Glu.gluSphere(quad, radius, 30, 30);
            Gl.glPopMatrix();

            Glu.gluDeleteQuadric(quad);
        }

        /// <summary>
        /// Draws a 5-pixel point at each contact slot center of every node in the chosen spatial
        /// graph. Each slot gets a new random color on every call, so the colors change on each
        /// redraw, and each channel falls in 0..254 because Random.Next's upper bound is exclusive.
        /// </summary>
        private void DrawSlotsCenters(int graphindex)
        {
            if (spatialgraphs == null) return;
            Random rd = new Random();
            Gl.glPointSize(5);
            Gl.glBegin(Gl.GL_POINTS);
            ComponentGraph spatialGraph = spatialgraphs[graphindex];
            foreach (ComponentGraphNode agn in spatialGraph.nodes)
            {
                foreach (Slot slot in agn.contactSlots)
                {
                    Color c = Color.FromArgb(rd.Next(0, 255), rd.Next(0, 255), rd.Next(0, 255));
                    Gl.glColor3ub(c.R, c.G, c.B);
                    Gl.glVertex3d(slot.center.x, slot.center.y, slot.center.z);
                }
            }
            Gl.glEnd();
        }

        #endregion

        #region Grouping components

        /// <summary>
        /// Group components and merge into a single component
        /// </summary>
        /// <param name="components"></param>
        /// <returns>grouped component</returns>
        public MeshComponent GroupComponents(List<MeshComponent> components)
        {
            // An empty list gives null and leaves everything unchanged. Otherwise the originals
            // are removed, the merged component is appended at the end, and it becomes the only
            // selection. For example, grouping B and D in [A,B,C,D] leaves [A,C,BD], which is why
            // indices are reassigned afterwards.
            if (components.Count < 1) return null;

            MeshComponent c = MergeComponents(components);

            foreach (MeshComponent comp in components)
            {
                meshComponents.Remove(comp);
            }

            meshComponents.Add(c);
            selectedMeshComponents.Clear();
            selectedMeshComponents.Add(c);

            // reassign components' index
            AssignMeshComponnetIndex(meshComponents);
            return c;
        }
        #endregion
    }
}
