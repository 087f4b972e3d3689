/*
 * Adds component annotation to the OpenGL mesh view: it draws the component graph, cuboid outlines
 * and slot centers, and turns mouse rectangles, clicks and sketch strokes into selections and
 * edits. Each rectangle pick builds a drag rectangle from mouseDownPosition and currMousePosition.
 * It calls ObtainGLProjector, then projects bounding-box corners, contact points or vertices
 * through glProjector and tests them against that rectangle. Selected mesh components can be
 * merged by GroupComponents and renumbered by AssignComponnetIndex. CreateComponentGraph turns
 * them into graph nodes, which AddComponentEdge links by relation type. The sketch path runs
 * GenerateSketchImage, then GuessSketch2ComponentsRelation (which first calls
 * GetSketchReferences), then ComputeMatches on the saved image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tao.Platform.Windows;
using Tao.OpenGl;
using System.Windows.Forms;
using MyGeometry;
using System.Drawing;


namespace IsolineSegmentation
{
    public partial class MeshView : SimpleOpenGlControl
    {
        #region --functions for drawing component graph--
        /// <summary>
        /// Draws the graph as plain red points at node positions and yellow lines for edges.
        /// Lighting is off during the draw so the colors are not shaded, and it is turned back on
        /// at the end.
        /// </summary>
        void DrawComponentGraphFlat()
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            
            //draw center        
            Gl.glColor3ub(255, 0, 0);
            // The point size is set before glBegin because it cannot change inside a Begin/End
            // pair. It is reset to 1 after glEnd so later point drawing is not enlarged.
            Gl.glPointSize(10f);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (ComponentGraphNode node in componentGraph.nodes)
            {
                Gl.glVertex3d(node.pos.x, node.pos.y, node.pos.z);
            }
            Gl.glEnd();            
            Gl.glPointSize(1f);

            // Each edge adds two vertices, so GL_LINES pairs them into one segment from start to
            // end. The width is restored to 1 afterwards.
            Gl.glLineWidth(2);
            Gl.glColor3ub(255, 255, 0);
            Gl.glBegin(Gl.GL_LINES);
            foreach (ComponentGraphEdge edge in componentGraph.edges)
            {
                Gl.glVertex3d(edge.start.pos.x, edge.start.pos.y, edge.start.pos.z);
                Gl.glVertex3d(edge.end.pos.x, edge.end.pos.y, edge.end.pos.z);                
            }
            Gl.glEnd();
            Gl.glLineWidth(1f);

            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws each node as a small lime sphere and each edge as a gold arrow from start toward
        /// end. An edge that is not directional gets a second arrow from end toward start, so it is
        /// shown pointing both ways.
        /// </summary>
        void DrawComponentGraph()
        {
            //draw nodes
            foreach (ComponentGraphNode node in componentGraph.nodes)
            {
                RenderSolidSphere(node.pos, 0.002, Color.Lime);
            }

            foreach (ComponentGraphEdge edge in componentGraph.edges)
            {
                // The direction is normalized here, so Render3dArrow gets a unit vector and its
                // arrow length stays fixed at 0.2 however far apart the nodes are.
                Render3dArrow(edge.start.pos, (edge.end.pos - edge.start.pos).Normalize(), Color.Gold);
                if (!edge.directional)                
                    Render3dArrow(edge.end.pos, (edge.start.pos - edge.end.pos).Normalize(), Color.Gold);
            }

        }

        /// <summary>
        /// Draws a sky-blue ball at p, a shaft of length 0.2 along dir, and a cone head of length
        /// 0.1 that starts at the shaft tip yp. GLU cylinders are built along +z, so both cylinders
        /// are rotated from +z onto dir. One quadric serves all three shapes and is freed at the
        /// end.
        /// </summary>
        void Render3dArrow(Vector3d p, Vector3d dir, Color c)
        {
            double length = 0.2;
            double headLength = length / 2d;
            Vector3d yp = p + dir * length;
            double r = 0.009;
            double ballr = r * 2;

            // This is the angle in degrees between dir and +z. For dir = (1,0,0), dir.z is 0, so
            // the angle is 90.
            double angle = Math.Acos(dir.z / dir.Length()) * 180 / Math.PI;

            Glu.GLUquadric clindrin = Glu.gluNewQuadric();

            Color ballc = Color.SkyBlue;
            Gl.glColor3ub(ballc.R, ballc.G, ballc.B);
            Gl.glPushMatrix();
            Gl.glTranslated(p.x, p.y, p.z);
            Glu.gluSphere(clindrin, ballr, 40, 40);
            Gl.glPopMatrix();

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPushMatrix();
            Gl.glTranslated(p.x, p.y, p.z);
            // The axis (-dir.y, dir.x, 0) is the cross product of +z and dir. For dir = (1,0,0)
            // the axis is (0,1,0), and turning +z by 90 degrees about +y gives +x, matching dir.
            Gl.glRotated(angle, -dir.y, dir.x, 0);            
            Glu.gluCylinder(clindrin, r, r, length, 40, 40);
            Gl.glPopMatrix();

            Gl.glPushMatrix();
            Gl.glTranslated(yp.x, yp.y, yp.z);
            Gl.glRotated(angle, -dir.y, dir.x, 0);
            // The head is a cone: its base radius is the ball radius 0.018 and it narrows to
            // almost zero over headLength. It is translated to yp so it sits on the end of the
            // shaft.
            Glu.gluCylinder(clindrin, ballr, .0001, headLength, 40, 40);
            Gl.glPopMatrix();
            
            Glu.gluDeleteQuadric(clindrin);

        }

        /// <summary>
        /// Draws one sphere of the given radius and color at p. It uses its own quadric, which is
        /// created and freed within the call, and a push/pop so the translation does not leak.
        /// </summary>
        void RenderSolidSphere(Vector3d p, double radius, Color c)
        {
            Glu.GLUquadric obj = Glu.gluNewQuadric();
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPushMatrix();
            Gl.glTranslated(p.x, p.y, p.z);
            Glu.gluSphere(obj, radius, 30, 30);
            Gl.glPopMatrix();
            Glu.gluDeleteQuadric(obj);
        }
        #endregion

        #region --struct graph--
        /// <summary>
        /// Draws the center of every contact slot of every node in spatialgraphs[graphindex] as a
        /// 5-pixel point. The method returns at once if spatialgraphs is null, but graphindex must
        /// be a valid index into it.
        /// </summary>
        private void DrawSlotsCenters(int graphindex)
        {
            if (spatialgraphs == null)
                return;
            // A new Random is made on each call, so slot colors change every time the view
            // repaints. Next(0, 255) excludes 255, so each channel falls in 0..254.
            Random random = new Random();
            Gl.glPointSize(5);
            Gl.glBegin(Gl.GL_POINTS);
            ComponentGraph graph = spatialgraphs[graphindex];
            foreach (ComponentGraphNode node in graph.nodes)
            {
                foreach (Slot slot in node.contactSlots)
                {
                    Color c = Color.FromArgb(random.Next(0, 255), random.Next(0, 255), random.Next(0, 255));
                    Gl.glColor3ub(c.R, c.G, c.B);
                    Gl.glVertex3d(slot.center.x, slot.center.y, slot.center.z);
                }
            }
            Gl.glEnd();
        }
        #endregion

        #region --functions for component selection--
        /// <summary>
        /// Merges all selected mesh components into one component, named and typed through a
        /// FormInput dialog. It does nothing when the selection is empty or the dialog is not
        /// confirmed with OK.
        /// </summary>
        public void GroupComponents()
        {
            if (selectedMeshComponents.Count < 1)
                return;            
            ComponentSaveOptions options = new ComponentSaveOptions();
            FormInput input = new FormInput(options);

            if (input.ShowDialog() == DialogResult.OK)
            {
                // The vertex positions, face indices and vertex indices of the selected components
                // are appended in selection order, one after another.
                List<double> vertexPos = new List<double>();
                List<int> faceIndex = new List<int>();
                List<int> vertexIndex = new List<int>();

                foreach (MeshComponent meshComponent in selectedMeshComponents)
                {
                    vertexPos.AddRange(meshComponent.vertexPos);
                    faceIndex.AddRange(meshComponent.faceIndex);
                    vertexIndex.AddRange(meshComponent.vertexIndex);
                }
                MeshComponent newComponent = new MeshComponent(vertexIndex, vertexPos, faceIndex);
                newComponent.type = options.ComponentType;
                newComponent.name = options.ComponentName;
                // The bounding box is computed for the merged geometry. Later rectangle and point
                // picks test against this box's corners.
                newComponent.FindBoundingBox();
                
                // The old components are taken out of meshComponents, and the merged one is added
                // and left as the only selection. AssignComponnetIndex then renumbers the list so
                // indices stay consecutive after the removals.
                foreach (MeshComponent oldcomponent in selectedMeshComponents)
                {
                    meshComponents.Remove(oldcomponent);
                }
                meshComponents.Add(newComponent);
                selectedMeshComponents.Clear();
                selectedMeshComponents.Add(newComponent);
                AssignComponnetIndex();
            }
        }

        #endregion

        /// <summary>
        /// Draws the outline of every polygon of the proxy as line segments in color c at the given
        /// width. A null proxy draws nothing.
        /// </summary>
        void DrawCuboid3D(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null)
                return;
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Color c1 = Color.FromArgb(30, c);
            Gl.glColor4ub(c1.R, c1.G, c1.B, c1.A);
            Gl.glEnable(Gl.GL_CULL_FACE);
            
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(width);

            // Each polygon point is joined to the next, and the modulo wraps the last point back
            // to the first. A 4-point face therefore gives 4 segments: 0-1, 1-2, 2-3 and 3-0.
            Gl.glBegin(Gl.GL_LINES);
            foreach (Polygon poly in cuboid.polygons)
            {
                for (int i = 0; i < poly.points3.Count; i++)
                {
                    Point3 p1 = poly.points3[i];
                    Point3 p2 = poly.points3[(i + 1) % poly.points3.Count];
                    Gl.glVertex3d(p1.pos.x, p1.pos.y, p1.pos.z);
                    Gl.glVertex3d(p2.pos.x, p2.pos.y, p2.pos.z);
                }
            }
            Gl.glEnd();
            Gl.glLineWidth(1f);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        #region --interations of annotation--
        /// <summary>
        /// Selects mesh components whose bounding box has at least one corner inside the drag
        /// rectangle. Holding Shift adds to the current selection, holding Control removes from it,
        /// and no modifier replaces it. In each mode a component is handled once: the loop breaks
        /// at its first corner that qualifies.
        /// </summary>
        private void SelectComponentsByRect()
        {
            if (meshComponents == null)
                return;

            // The rectangle is built from the component-wise min and max of the two mouse
            // positions, so it works for any drag direction. For example, a drag from (300,80) to
            // (120,200) gives the corner (120,80) and a size of 180 by 120.
            Vector2d xy1 = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d xy2 = Vector2d.Max(mouseDownPosition, currMousePosition) - xy1;
            Rectangle selectRect = new Rectangle((int)xy1.x, (int)xy1.y, (int)xy2.x, (int)xy2.y);            
            // A projected corner is tested only if it lands inside the control's client area, so
            // corners projected off-screen never select anything.
            Rectangle viewRect = new Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector proj = glProjector;
            List<MeshComponent> meshComponentList = meshComponents;
            // While onlycheckxy is true, the || short-circuits and the depth comparison is never
            // evaluated. Only the screen position then decides a hit.
            bool onlycheckxy = true;
            double mindepthdiff = depthTolerance;

            if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                
                foreach (MeshComponent meshComponent in meshComponentList)
                {
                    // In add mode, components that are already selected are skipped so the list
                    // gets no duplicates.
                    if (selectedMeshComponents.Contains(meshComponent))
                        continue;
                    foreach (Point3 p in meshComponent.boundingBox.points3)
                    {
                        Vector3d sp = proj.Project(p.pos);
                        if (viewRect.Contains((int)sp.x, (int)sp.y))
                        {
                            bool recontainspos = selectRect.Contains((int)sp.x, (int)sp.y);
                            recontainspos &= onlycheckxy || proj.GetDepthValue((int)sp.x, (int)sp.y) - sp.z >= mindepthdiff;
                            if (recontainspos)
                            {                                
                                selectedMeshComponents.Add(meshComponent);
                                break;
                            }    
                        }                        
                    }
                }
            }
            else if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                foreach (MeshComponent meshComponent in meshComponentList)
                {
                    // In remove mode, only components that are currently selected are examined.
                    if (!selectedMeshComponents.Contains(meshComponent))
                        continue;
                    foreach (Point3 p in meshComponent.boundingBox.points3)
                    {
                        Vector3d sp = proj.Project(p.pos);
                        if (viewRect.Contains((int)sp.x, (int)sp.y))
                        {
                            bool recontainspos = selectRect.Contains((int)sp.x, (int)sp.y);
                            recontainspos &= onlycheckxy || proj.GetDepthValue((int)sp.x, (int)sp.y) - sp.z >= mindepthdiff;
                            if (recontainspos)
                            {
                                selectedMeshComponents.Remove(meshComponent);
                                break;
                            }    
                        }                        
                    }
                }
            }
            else
            {
                // With no modifier the selection is cleared first, so the result holds only what
                // this rectangle touches.
                selectedMeshComponents.Clear();
                foreach (MeshComponent meshComponent in meshComponentList)
                {
                    foreach (Point3 p in meshComponent.boundingBox.points3)
                    {
                        Vector3d sp = proj.Project(p.pos);
                        if (viewRect.Contains((int)sp.x, (int)sp.y))
                        {
                            bool recontainspos = selectRect.Contains((int)sp.x, (int)sp.y);                                
                            recontainspos &= onlycheckxy || proj.GetDepthValue((int)sp.x, (int)sp.y) - sp.z >= mindepthdiff;
                            if (recontainspos)
                            {                                
                                selectedMeshComponents.Add(meshComponent);
                                break;
                            }    
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// Picks one cuboid component from the first synthesized set whose bounding-box corner lies
        /// in the drag rectangle, favoring smaller projected depth. It sets selectedCuboidComponent
        /// to null first, so a drag that hits nothing leaves no selection.
        /// </summary>
        private void SelectCuboidComponnetByRect()
        {
            if (synthesizedCuboidMeshComponents.Count < 1)
                return;
            Vector2d xy1 = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d xy2 = Vector2d.Max(mouseDownPosition, currMousePosition) - xy1;
            Rectangle selectRect = new Rectangle((int)xy1.x, (int)xy1.y, (int)xy2.x, (int)xy2.y);
            Rectangle viewRect = new Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector proj = glProjector;
            List<CuboidMeshComponent> cuboidComponents = synthesizedCuboidMeshComponents[0];
            bool onlycheckxy = true;
            double mindepthdiff = depthTolerance;

            selectedCuboidComponent = null;
            double nearestdist = double.MaxValue;

            foreach (CuboidMeshComponent cuboidComponnet in cuboidComponents)
            {
                foreach (Point3 p in cuboidComponnet.boundingBox.points3)
                {
                    Vector3d sp = proj.Project(p.pos);
                    if (viewRect.Contains((int)sp.x, (int)sp.y))
                    {
                        bool recontainspos = selectRect.Contains((int)sp.x, (int)sp.y);
                        recontainspos &= onlycheckxy || proj.GetDepthValue((int)sp.x, (int)sp.y) - sp.z >= mindepthdiff;
                        // A corner replaces the current pick only if its depth sp.z is below the
                        // best depth seen so far. The loop then moves on to the next component. A
                        // component's corners are tested in order until one beats the current
                        // best, so the first corner that wins is the one recorded.
                        if (recontainspos && nearestdist > sp.z)
                        {
                            nearestdist = sp.z;
                            selectedCuboidComponent = cuboidComponnet;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes from every slot of every cuboid in the first synthesized set the contact points
        /// whose screen projection falls in the drag rectangle. Each touched slot then has its
        /// center recomputed.
        /// </summary>
        private void RemoveSlotPointsByRect()
        {
            if (synthesizedCuboidMeshComponents.Count < 1)
                return;
            Vector2d xy1 = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d xy2 = Vector2d.Max(mouseDownPosition, currMousePosition) - xy1;
            Rectangle selectRect = new Rectangle((int)xy1.x, (int)xy1.y, (int)xy2.x, (int)xy2.y);
            Rectangle viewRect = new Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector proj = glProjector;
            List<CuboidMeshComponent> cuboidComponents = synthesizedCuboidMeshComponents[0];
            bool onlycheckxy = true;
            double mindepthdiff = depthTolerance;

            foreach (CuboidMeshComponent cuboidComponnet in cuboidComponents)
            {
                List<Slot> slots = cuboidComponnet.node.contactSlots;
                int slotcount = slots.Count;
                for (int i = 0; i < slotcount; i++)
                {
                    // Hits are gathered in removelist and removed only after the foreach ends,
                    // because removing from contactPoints while enumerating it would throw.
                    List<Vector3d> removelist = new List<Vector3d>();
                    foreach (Vector3d p in slots[i].contactPoints)
                    {
                        Vector3d sp = proj.Project(p);
                        if (viewRect.Contains((int)sp.x, (int)sp.y))
                        {
                            bool recontainspos = selectRect.Contains((int)sp.x, (int)sp.y);
                            recontainspos &= onlycheckxy || proj.GetDepthValue((int)sp.x, (int)sp.y) - sp.z >= mindepthdiff;
                            if (recontainspos)
                            {
                                removelist.Add(p);
                            }
                        }
                    }

                    foreach (Vector3d item in removelist)
                    {
                        slots[i].contactPoints.Remove(item);
                    }
                    // ComputeCenter runs for every slot, even one that lost no points, so each
                    // center matches its remaining points.
                    slots[i].ComputeCenter();
                }
            }
        }

        /// <summary>
        /// Adds one contact point to a slot of selectedCuboidComponent. The point is the mean of
        /// the component's mesh vertices that project into the drag rectangle. The method requires
        /// a selected cuboid, and it returns without change if no vertex falls in the rectangle.
        /// </summary>
        private void AddSlotPointsByRect()
        {
            if (selectedCuboidComponent == null)
                return;
            Vector2d xy1 = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d xy2 = Vector2d.Max(mouseDownPosition, currMousePosition) - xy1;
            Rectangle selectRect = new Rectangle((int)xy1.x, (int)xy1.y, (int)xy2.x, (int)xy2.y);
            bool onlycheckxy = true;
            double mindepthdiff = depthTolerance;

            ObtainGLProjector();
            OpenGLProjector proj = glProjector;
            Mesh mesh = selectedCuboidComponent.mesh;
            int vcount = mesh.VertexCount;

            int cnt = 0;
            Vector3d center = new Vector3d();
            // VertexPos is a flat array holding x, y, z for each vertex, so ind advances by 3.
            // Vertex i starts at index 3*i.
            for (int i = 0, ind = 0; i < vcount; i++, ind += 3)
            {
                Vector3d p = new Vector3d(mesh.VertexPos, ind);
                Vector3d sp = proj.Project(p);//==>depth buffer must be accessed from OpenGL main thread,so not care about this            
                bool recontainspos = selectRect.Contains((int)sp.x, (int)sp.y);
                recontainspos &= onlycheckxy || proj.GetDepthValue((int)sp.x, (int)sp.y) - sp.z >= mindepthdiff;
                if (recontainspos)
                {
                    center += p;
                    cnt++;
                }
            }
            if (cnt == 0)
                return;
            // The sum is divided by the hit count, so the center of hits (0,0,0) and (2,0,0) is
            // (1,0,0).
            center /= cnt;

            Slot addtoslot = null;
            double distmin = double.MaxValue;
            ComponentGraphNode node = selectedCuboidComponent.node;

            // For each slot, the mesh on the other side is taken: end if this node is the slot's
            // start, otherwise start. The slot whose partner mesh has the vertex nearest to the
            // center wins.
            foreach (Slot slot in node.contactSlots)
            {
                ComponentGraphNode interactor = node == slot.start ? slot.end : slot.start;
                Mesh mesh1 = interactor.cuboidMeshComponent.mesh;
                for (int i = 0, ind = 0; i < mesh1.VertexCount; i++, ind += 3)
                {
                    Vector3d p = new Vector3d(mesh1.VertexPos, ind);
                    double dis = (p - center).Length();
                    if (dis < distmin)
                    {
                        addtoslot = slot;
                        distmin = dis;
                    }
                }

            }

            if (addtoslot != null)
            {
                // The first manual edit of a slot clears its computed contact points, so from then
                // on only the added points define it. The modified flag makes this clearing happen
                // once.
                if (!addtoslot.modified)
                {
                    addtoslot.contactPoints.Clear();
                    addtoslot.modified = true;
                }

                // The clonned slot has its own modified flag and gets the same treatment. Both
                // copies then receive the same point and recompute their centers.
                if (!addtoslot.clonned.modified)
                {
                    addtoslot.clonned.contactPoints.Clear();
                    addtoslot.clonned.modified = true;
                }
                addtoslot.contactPoints.Add(center);
                addtoslot.ComputeCenter();
                addtoslot.CopyCenter();

                addtoslot.clonned.contactPoints.Add(center);
                addtoslot.clonned.ComputeCenter();
                addtoslot.clonned.CopyCenter();
            }

        }
        #endregion

        #region --Modeling with the cuboid base--
        /// <summary>
        /// Returns the mesh component with a bounding-box corner nearest to the mouse in screen
        /// space. A corner counts only if it is closer than 500 pixels. The method returns null
        /// when there are no components or no corner is that close.
        /// </summary>
        MeshComponent SelectComponentsByPoint(Vector2d mousepos)
        {
            if (meshComponents == null)
                return null;            
            Rectangle viewRect = new Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector proj = glProjector;
            List<MeshComponent> meshComponentList = meshComponents;
            double mindist = double.MaxValue;
            MeshComponent selectedCom = null;
            foreach (MeshComponent meshComponent in meshComponentList)
            {
                foreach (Point3 p in meshComponent.boundingBox.points3)
                {
                    Vector3d p2d = proj.Project(p.pos);
                    // Only the screen x and y are compared, so a corner hidden behind another
                    // component can still be the nearest.
                    Vector2d pxy = p2d.XY();
                    double dist = (pxy - mousepos).Length();
                    if (dist < mindist && dist < 500)
                    {
                        selectedCom = meshComponent;
                        mindist = dist;
                    }
                }
            }
            return selectedCom;
        }
        /// <summary>
        /// 将分割后的部分归于地面，让地平面为y=0；
        /// </summary>
        public void LocateMesh2Ground()
        {
            // Finds the smallest y among the mesh vertices and subtracts it from every y, so the
            // lowest vertex ends at y = 0. For example, with ymin = -0.35, a vertex at y = 0.1
            // moves to 0.45.
            if (MeshRecord == null)
                return;
            Mesh mesh = MeshRecord.Mesh;
            int vcount = mesh.VertexCount;

            double ymin = double.MaxValue;

            for (int i = 0, ind = 0; i < vcount; i++, ind += 3)
            {
                double y = mesh.VertexPos[ind + 1];
                if (y < ymin)
                    ymin = y;
            }

            for (int i = 0, ind = 0; i < vcount; i++, ind += 3)
            {
                mesh.VertexPos[ind + 1] -= ymin;
            }

            // The same ymin is subtracted from each component's vertices and bounding box, and
            // from the graph node positions. This keeps them aligned with the moved mesh.
            if (meshComponents != null)
            {
                foreach (MeshComponent mc in meshComponents)
                {
                    int n = mc.vertexCount;
                    for (int i = 0, ind = 0; i < n; i++, ind += 3)
                    {
                        mc.vertexPos[ind + 1] -= ymin;
                    }
                    // The box center and its corner points get the same shift.
                    mc.boundingBox.center.pos.y -= ymin;
                    foreach (Point3 bp in mc.boundingBox.points3)
                        bp.pos.y -= ymin;
                }
            }

            if (componentGraph != null)
            {
                for (int i = 0; i < componentGraph.nodes.Count; i++)
                {
                    componentGraph.nodes[i].pos.y -= ymin;
                }
            }
        }

        /// <summary>
        /// Numbers the components 0, 1, 2 and so on in list order. It must run again after any
        /// change to meshComponents so that each index matches the component's position.
        /// </summary>
        public void AssignComponnetIndex()
        {
            int index = 0;
            foreach (MeshComponent meshComponent in meshComponents)
            {
                meshComponent.index = index++;
            }
        }

        /// <summary>
        /// Replaces componentGraph with a new graph holding one node per mesh component, in list
        /// order, with no edges. Each node takes its position and scale from the component's
        /// bounding box.
        /// </summary>
        public void CreateComponentGraph()
        {
            //这个图貌似只是 储存数据用的
            componentGraph = new ComponentGraph();
            string workpath = meshRecord.Filename;
            // The file name is the text after the last backslash of the mesh path. For a path
            // ending in chair.obj, modelfile is chair.obj, and name drops the last four
            // characters, giving chair.
            int ind = workpath.LastIndexOf('\\');
            string modelfile = workpath.Substring(ind + 1, workpath.Length - ind - 1);
            componentGraph.meshfile = "D:\\Model_Mehses\\man_made\\components_base\\" + modelfile;
            
            string name = workpath.Substring(ind + 1, workpath.Length - ind - 5);
            name = "D:\\Model_Mehses\\man_made\\components_base\\" + name;

            int iseg = 0;
            int index = 0;
            foreach (MeshComponent meshComponent in meshComponents)
            {                
                // Node k is given the mesh file name followed by _k and .obj, using the same
                // counter order as the node indices.
                string file = name + "_" + (iseg++) + ".obj";
                ComponentGraphNode node=new ComponentGraphNode(index++);
                node.pos = meshComponent.boundingBox.center.pos;
                node.scale = meshComponent.boundingBox.scale;
                node.meshfile = file;
                node.name = meshComponent.name;                
                componentGraph.nodes.Add(node);
            }
        }

        /// <summary>
        /// Links nodes s and t with an edge of the given type; a self-link (s equal to t) is
        /// ignored. If no graph exists it is built first, and s and t must be valid node indices.
        /// </summary>
        public void AddComponentEdge(int s,int t,ComponentEdgeType type)
        {
            if (s == t)
                return;

            if (componentGraph == null)
                CreateComponentGraph();

            ComponentGraphNode startNode = componentGraph.nodes[s];
            ComponentGraphNode endNode = componentGraph.nodes[t];
            
            ComponentGraphEdge edge1 = new ComponentGraphEdge(startNode, endNode,false);
            ComponentGraphEdge edge2 = null;
            edge1.type = type;
            startNode.edges.Add(edge1);
            // Underneath becomes two directed edges: start to end typed Underneath, and end to
            // start typed Upon. Each node stores only its own outgoing edge.
            if (type == ComponentEdgeType.Underneath)
            {
                edge1.directional = true;
                edge2 = new ComponentGraphEdge(endNode, startNode, true);
                edge2.type = ComponentEdgeType.Upon;
                endNode.edges.Add(edge2);                
            }
            else
                endNode.edges.Add(edge1);
            componentGraph.edges.Add(edge1);
            if(edge2!=null)
                componentGraph.edges.Add(edge2);
        }

        /// <summary>
        /// Moves to the next synthesized model and wraps to 0 after the last. There must be at
        /// least one model, since a count of zero makes the modulo divide by zero.
        /// </summary>
        public void NextModel()
        {
            this._curr_mesh_displayindex = (this._curr_mesh_displayindex + 1) % synthesizedCuboidMeshComponents.Count;
            this.Refresh();
        }

        public void PrevModel()
        {
            // The count is added before the modulo so the index never goes negative. With 3
            // models, stepping back from 0 gives (0 - 1 + 3) % 3 = 2.
            this._curr_mesh_displayindex = (this._curr_mesh_displayindex - 1 + synthesizedCuboidMeshComponents.Count) % synthesizedCuboidMeshComponents.Count;
            this.Refresh();
        }
        #endregion

        #region --sketch2model temporary implementation--
        /// <summary>
        /// For each annotation stroke, finds the cuboid component the stroke circles and a contact
        /// point on its front face. The results are appended to referenceCuboidComponents and
        /// referenceContactPoints, one entry per stroke that hits a box. referenceNormal holds the
        /// normal from the last such stroke.
        /// </summary>
        public void GetSketchReferences()
        {
            referenceCuboidComponents = new List<CuboidMeshComponent>();
            referenceContactPoints = new List<Vector3d>();
            
            ObtainGLProjector();

            List<Rectangle> rectlist = new List<Rectangle>();
            // Each cuboid gets the screen-space rectangle that bounds its projected corners.
            // rectlist is filled in the same order as cuboidMeshComponents, so rectind maps a
            // rectangle back to its cuboid.
            foreach (CuboidMeshComponent cmc in cuboidMeshComponents)
            {
                double minx = double.MaxValue;
                double miny = double.MaxValue;
                double maxx = double.MinValue;
                double maxy = double.MinValue;

                foreach (Point3 p in cmc.boundingBox.points3)
                {
                    Vector2d sp = glProjector.Project(p.pos).XY();
                    if (minx > sp.x) minx = sp.x;
                    if (miny > sp.y) miny = sp.y;

                    if (maxx < sp.x) maxx = sp.x;
                    if (maxy < sp.y) maxy = sp.y;
                }

                int x = (int)minx;
                int y = (int)miny;
                int w = (int)(maxx - minx);
                int h = (int)(maxy - miny);

                Rectangle rect = new Rectangle(x, y, w, h);
                rectlist.Add(rect);
            }

            foreach (List<Vector2d> annotatePoints in allScreenAnnotatePoints)
            {
                //先找到所有被圈到的box，然后返回depth最小的那个box
                Set<CuboidMeshComponent> loopsetcontainer = new Set<CuboidMeshComponent>();
                CuboidMeshComponent fetchedcuboidc = null;

                int rectind = 0;
                foreach (Rectangle rect in rectlist)
                {
                    foreach (Vector2d p in annotatePoints)
                    {
                        if (rect.Contains((int)p.x, (int)p.y))
                        {
                            loopsetcontainer.Add(cuboidMeshComponents[rectind]);
                            break;
                        }
                    }
                    rectind++;
                }
                // A stroke that touches no cuboid rectangle is skipped and adds nothing, so the
                // two reference lists stay parallel.
                if (loopsetcontainer.Count() == 0)
                    continue;
                if (loopsetcontainer.Count() > 1)
                {
                    double leastdepthvalture = double.MaxValue;
                    CuboidMeshComponent leastcuboidc = null;

                    foreach (CuboidMeshComponent c in loopsetcontainer)
                    {
                        // When several boxes are hit, the one whose projected center has the
                        // smallest depth is kept.
                        double depth = glProjector.Project(c.boundingBox.center.pos).z;
                        if (depth < leastdepthvalture)
                        {
                            leastdepthvalture = depth;
                            leastcuboidc = c;
                        }
                    }
                    fetchedcuboidc = leastcuboidc;
                }
                else
                {
                    fetchedcuboidc = loopsetcontainer.ToArray()[0];
                }

                referenceCuboidComponents.Add(fetchedcuboidc);
                
                // The stroke's first and last points define the screen line that is intersected
                // with the face.
                Vector2d p1 = annotatePoints[0];
                Vector2d p2 = annotatePoints[annotatePoints.Count()-1];
                PolyProxy cuboid = fetchedcuboidc.boundingBox;
                Polygon nearestpoly = null;
                double depthmin = double.MaxValue;
                foreach (Polygon poly in cuboid.polygons)
                {
                    // The face whose projected center has the least depth is taken as the facing
                    // side, and its normal becomes referenceNormal.
                    Vector3d c=glProjector.Project(poly.center.pos);
                    if (c.z < depthmin)
                    {
                        depthmin = c.z;
                        nearestpoly = poly;
                    }
                }
                referenceNormal = nearestpoly.normal.Normalize();



                Vector3d contactpoint = new Vector3d();
                int pcount=nearestpoly.points3.Count();
                double mindiff=double.MaxValue;
                //求出直线和多边形的交点                
                for(int i=0;i<pcount;i++)
                {
                    Point3 p3=nearestpoly.points3[i];
                    Point3 p3n=nearestpoly.points3[(i+1)%pcount];
                    Vector2d p3_scr=glProjector.Project(p3.pos).XY();
                    Vector2d p3n_scr=glProjector.Project(p3n.pos).XY();
                    // Solves s(p1 - p2) + t(p3n_scr - p3_scr) = p3n_scr - p2, with res.y taken as
                    // t. That point equals t*p3 + (1-t)*p3n on the edge, and the same weights are
                    // applied to the 3D endpoints.
                    Matrix2d m2d=new Matrix2d(p1.x-p2.x,p3n_scr.x-p3_scr.x,p1.y-p2.y,p3n_scr.y-p3_scr.y);
                    Vector2d res=m2d.Inverse()* (p3n_scr - p2);
                    Vector3d pos=res.y*p3.pos+(1-res.y)*p3n.pos;
                    // diff is how far t lies outside [0,1]: t = 1.3 gives 0.3, t = -0.2 gives 0.2,
                    // and t = 0.5 gives 0. The edge with the smallest diff supplies the contact
                    // point. Because the comparison is strict, the first edge with diff 0 is kept.
                    double diff = res.y < 0 ? -res.y : 0;
                    if(res.y>1) diff = res.y - 1;
                    if(diff<mindiff)
                    {
                        mindiff=diff;
                        contactpoint=pos;
                    }
                }
                referenceContactPoints.Add(contactpoint);
            }
        }
        /// <summary>
        /// Gives each reference cuboid a relation to the sketch by comparing the cuboid's projected
        /// y span with the y span of the sketch rectangle. If there are no cuboids or no
        /// references, both referenceRelations and referenceCuboidComponents are set to null.
        /// </summary>
        public void GuessSketch2ComponentsRelation()
        {
            GetSketchReferences();
            if (cuboidMeshComponents.Count == 0 || referenceCuboidComponents.Count == 0)
            {
                referenceRelations = null;
                referenceCuboidComponents = null;
                return;
            }
            referenceRelations = new List<ComponentEdgeType>();
            Rectangle sketchRect = GetSketchImageRect();
            double rymin = sketchRect.Y;
            double rymax = sketchRect.Y + sketchRect.Height;
            foreach (CuboidMeshComponent c in referenceCuboidComponents)
            {
                double boxymin = double.MaxValue;
                double boxymax = double.MinValue;
                foreach (Point3 p in c.boundingBox.points3)
                {
                    Vector2d sp = glProjector.Project(p.pos).XY();
                    if (boxymin > sp.y)
                        boxymin = sp.y;
                    if (boxymax < sp.y)
                        boxymax = sp.y;
                }

                // With a sketch y span of 100..150: a box spanning 80..120 reaches past 100 and is
                // Underneath. A box spanning 160..200 lies beyond 150 and is Upon. A box spanning
                // 110..140 lies inside and is Contact.
                if (boxymax < rymin || (boxymin < rymin && boxymax > rymin))
                    referenceRelations.Add(ComponentEdgeType.Underneath);
                else if (boxymin > rymax || (boxymin < rymax && boxymax > rymax))
                    referenceRelations.Add(ComponentEdgeType.Upon);
                else
                    referenceRelations.Add(ComponentEdgeType.Contact);
            }
            
        }

        /// <summary>
        /// Requires at least one stroke. It switches the modeler to sketch-to-model suggestions,
        /// then renders and saves the sketch image to a fixed file. Relations are guessed next, and
        /// ComputeMatches is given that file path.
        /// </summary>
        public void FindSketchTopMatches()
        {
            if (allScreenStrokePoints.Count < 1)
                return;            
            cuboidModeler.suggestmode = CuboidModeler.SuggestionMode.sketch2model;

            string sketchImageFile = "d:\\tmp.jpg";
            GenerateSketchImage(sketchImageFile);
            GuessSketch2ComponentsRelation();
            ComputeMatches(sketchImageFile);
        }

        /// <summary>
        /// Returns the screen rectangle that bounds every point of all strokes in the active set:
        /// annotation strokes when usingAnnotateSketchOnly is set, otherwise the drawn strokes.
        /// </summary>
        private Rectangle GetSketchImageRect()
        {
            List<List<Vector2d>> allScreenSketchPoints = usingAnnotateSketchOnly ? allScreenAnnotatePoints : allScreenStrokePoints;

            double minx = double.MaxValue;
            double miny = double.MaxValue;
            double maxx = double.MinValue;
            double maxy = double.MinValue;
            foreach (List<Vector2d> strokePoints in allScreenSketchPoints)
            {
                foreach (Vector2d point in strokePoints)
                {
                    if (minx > point.x) minx = point.x;
                    if (miny > point.y) miny = point.y;

                    if (maxx < point.x) maxx = point.x;
                    if (maxy < point.y) maxy = point.y;
                }
            }

            int xraioface = (int)minx;
            int yraioface = (int)miny;
            int wraioface = (int)(maxx - minx);
            int hraioface = (int)(maxy - miny);


            return new Rectangle(xraioface, yraioface, wraioface, hraioface);
        }

        private void GenerateSketchImage(string file)
        {
            Rectangle rect = GetSketchImageRect();//一个针对草图范围的矩形

            // The rectangle is grown into a square 12% larger than its longer side and stays
            // centered. For 200 by 100, size is 224, padx is 12 and pady is 62, so the result is
            // 224 by 224.
            double ratio = 1.12;
            double size = Math.Max(rect.Width, rect.Height) * ratio;
            int padx = (int)(size - rect.Width) / 2;
            int pady = (int)(size - rect.Height) / 2;
            rect.X -= padx;
            rect.Y -= pady;
            rect.Width += padx * 2;
            rect.Height += pady * 2;
            // Each side is trimmed to a multiple of 4. A row of 3 bytes per pixel is then a
            // multiple of 4 bytes long, so with a 4-byte pack alignment the rows fit the w*h*3
            // buffer exactly.
            rect.Width -= rect.Width % 4;
            rect.Height -= rect.Height % 4;
            

            // While showObjSketchOnly is true the view redraws with only the sketch, so that is
            // what glReadPixels captures. The flag is reset after saving.
            showObjSketchOnly = true;
            this.Refresh();

            int w = rect.Width;
            int h = rect.Height;
            byte[] imgBufSource = new byte[w * h * 3];            
            this.Refresh();
            Gl.glReadPixels(rect.X, rect.Y, rect.Width, rect.Height, Gl.GL_BGR, Gl.GL_UNSIGNED_BYTE, imgBufSource);

            Emgu.CV.Image<Emgu.CV.Structure.Bgr, Byte> sketchimage = new Emgu.CV.Image<Emgu.CV.Structure.Bgr, Byte>(w, h);
            sketchimage.Bytes = imgBufSource;
            // glReadPixels returns rows starting from the bottom, so the image is flipped
            // vertically before saving to put it upright.
            sketchimage = sketchimage.Flip(Emgu.CV.CvEnum.FLIP.VERTICAL);
            sketchimage.Save(file);
            
            showObjSketchOnly = false;
        }
        #endregion
    }
}
