/*
 * Animates the models held in the view's modelGraph and edits that graph in place, redrawing with
 * Refresh after each step on the calling thread. RotateWheels spins parts named as wheels or
 * pedals while sliding every part along -x. RaceTrack finds a closed cycle of track pieces from
 * node names and edge face indices, then moves a loaded ball mesh (the trackball field) piece by
 * piece with per-step translations and rotations. BalanceHeight detects leaf pieces that sit below
 * their neighbour and hands off to CorrectGraph, which renumbers levels, fills each gap with
 * cloned pieces joined by new edges, and lifts everything above y = 0 when needed. CheckValidity
 * only reports, by message box, whether entry and exit pieces are named, and Pair is a two-value
 * holder whose equality ignores order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows;
using Timer = System.Timers.Timer;
using MyGeometry;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Linq;


namespace ShapeGraph
{
    #region delegates

    #endregion

    public partial class MeshView : SimpleOpenGlControl
    {
        #region fields

        #region res
        public static int DEFAULTCOLORINDEX = 14;

        /// <summary>
        /// Constructs a list of mapping from ID index to color instance
        /// </summary>
        public static System.Drawing.Color[] colorMall = null;
        public static float[][] materialMall = null;
        #endregion

        static double gridWidth = 2.0;
        #endregion

        #region events

        #endregion


        #region enums

        /// <summary>
        /// Each member has an explicit value, so casts between int and the mode stay stable if
        /// members are reordered or new ones are appended after SelectBoundingboxFace.
        /// </summary>
        public enum EnumOperationMode : int
        {
            Viewing = 0,
            FitCircle3D = 1,
            SpecifyContacts = 2,
            ComponentGrouping = 3,
            Picking = 4,
            Sketching = 5,
            AddRelationGraphEdge = 6,
            AddEraseSlotPoints = 7,
            SelectCuboidMeshComponent = 8,
            AssignTouchingConstraint = 9,
            UpdateContact = 10,
            SelectBoundingboxFace = 11
            
        }


        public delegate void OnPickingHandler(object sender, int index);

        #endregion

        #region interfaces
        public interface IMeshDisplay
        {
            /// <summary>
            /// Draws itself in OpenGL
            /// </summary>
            void Display();

            /// <summary>
            /// Set itslef up
            /// </summary>
            void SetData();
        }
        #endregion

        /// <summary>
        /// Blocks for 1000 frames of a 10 ms sleep plus render time. Each frame turns every
        /// collected wheel or pedal mesh by π/20 (9°) and then moves every node's mesh by -0.005 in
        /// x. After all frames the wheels have turned 50π, which is 25 full turns, and the whole
        /// model has moved 5 units along -x.
        /// </summary>
        public void RotateWheels()
        {
            List<ModelGraphNode> wheels = new List<ModelGraphNode>();

            foreach (ModelGraphNode node in this.modelGraph.graphNodes)
            {
                ModelGraphNode n = node as ModelGraphNode;
                // Matching is a case-sensitive substring test on the node name, and a node that
                // matches both words is still added only once.
                if ((n.name.Length >= 5) && ((n.name.Contains("wheel")) || (n.name.Contains("pedal"))))
                {
                    wheels.Add(n);
                }
            }

            double angle = Math.PI / 20.0;
            int iteration = 1000;
            int tt = 0;
            // The entries set below form a rotation by angle in the x-y plane, which is a turn
            // about the z axis; the 1s on the z and w diagonal keep those coordinates.
            Matrix4d rotation = new Matrix4d();
            rotation[0, 0] = Math.Cos(angle);
            rotation[0, 1] = -1 * Math.Sin(angle);
            rotation[1, 0] = Math.Sin(angle);
            rotation[1, 1] = Math.Cos(angle);
            rotation[2, 2] = 1;
            rotation[3, 3] = 1;

            Vector3d dis = new Vector3d(-0.005, 0, 0);
            Matrix4d shift = Matrix4d.TranslationMatrix(dis);
            while (tt < iteration)
            {
                foreach (ModelGraphNode wheel in wheels)
                {
                    ModelGraphNode n = wheel as ModelGraphNode;
                    // The rotation goes through TransformCenter every frame, so each wheel's angle
                    // grows by π/20 per frame rather than being set absolutely.
                    n.meshComponent.mesh.TransformCenter(rotation);
                }

                foreach (ModelGraphNode node in this.modelGraph.graphNodes)
                {
                    ModelGraphNode n = node as ModelGraphNode;
                    Vector3d c = n.meshComponent.boundingBox.center.pos;
                    // The shift is applied to every node, wheels included, after their spin in the
                    // same frame, so the spinning parts travel with the rest.
                    n.meshComponent.mesh.TransformCenter(shift);
                }
                // Refresh redraws immediately before the 10 ms pause; without the pause the 1000
                // frames would run as fast as rendering allows.
                this.Refresh();

                System.Threading.Thread.Sleep(10);
                tt++;

            }




        }

        /// <summary>
        /// loop[0] is read unconditionally, so the graph must hold a start plane as selected below.
        /// The method chooses the start piece, loads and fits the ball, builds the ordered cycle in
        /// loop and loopEdges, checks that it closes, then animates the ball across each piece in
        /// order.
        /// </summary>
        public void RaceTrack()
        {
            List<ModelGraphNode> loop = new List<ModelGraphNode>();
            List<ModelGraphEdge> loopEdges = new List<ModelGraphEdge>();
            ModelGraph graph = this.modelGraph;

            // n first holds the node count and is later reused for the cycle length.
            int n = graph.graphNodes.Count;
            
            foreach (ModelGraphNode node in graph.graphNodes)
            {
                ModelGraphNode nn = node as ModelGraphNode;
                // A start piece has "plane" in its name but not "up", has no neighbour named
                // "upplane", and owns an edge whose two face indices are both odd. The first node
                // meeting all three conditions ends the search.
                if ((nn.name.Contains("plane")) && (!nn.name.Contains("up")))
                {
                    bool flag = true;
                    foreach (ModelGraphEdge edge in nn.edges)
                    {
                        ModelGraphEdge ee = edge as ModelGraphEdge;
                        ModelGraphNode adjNode = (ee.conntectingNodes[0] == nn ? ee.conntectingNodes[1] : ee.conntectingNodes[0]);
                        if (adjNode.name.Contains("upplane"))
                        {
                            flag = false;
                            break;
                        }
                    }

                    if (flag)
                    {
                        foreach (ModelGraphEdge edge in nn.edges)
                        {
                            ModelGraphEdge ee = edge as ModelGraphEdge;
                            // Both ends' face indices are tested, whichever end nn is; under the
                            // face layout the arc table below fits, the odd faces 1 and 3 are the
                            // +x and -x sides.
                            if ((ee.faceIndex[0] % 2 != 0) && (ee.faceIndex[1] % 2 != 0))
                            {
                                loop.Add(nn);
                                break;
                            }
                        }
                    }

                    if (loop.Count > 0)
                    {
                        break;
                    }
                }
            }

            // Loads the moving object from a fixed OBJ path into the trackball field, replacing
            // any earlier one; the reader is closed once the Mesh constructor returns.
            string filename = @"F:\Projects\GraphEditing\models\raceTrack\car.obj";
            System.IO.StreamReader stream = new System.IO.StreamReader(filename);
            string fileType = "obj";
            trackball = new Mesh(stream, fileType, true);
            stream.Close();


            ModelGraphNode baseNode = loop[0];
            double baseDis = double.MaxValue;
            Vector3d diff = new Vector3d();
            diff = baseNode.meshComponent.mesh.MaxCoord() - baseNode.meshComponent.mesh.MinCoord();
            // baseDis is the smaller horizontal extent of the start plane; for extents 4 × 0.2 × 2
            // it is 2.
            baseDis = Math.Min(diff.x, diff.z); 
            
            diff = baseNode.meshComponent.boundingBox.center.pos;
            // Uniform factor that makes the ball's bounding diagonal equal baseDis: a ball with
            // diagonal 10 on that plane gets bY = 0.2.
            double bY = baseDis / (trackball.MaxCoord() - trackball.MinCoord()).Length();
            Vector3d scale = new Vector3d(bY, bY, bY);
            Matrix4d scaling = Matrix4d.ScalingMatrix(scale);
            trackball.Transform(scaling);
            diff = baseNode.meshComponent.boundingBox.center.pos;
            // The target point is the plane's bounding-box centre moved to the plane mesh's
            // minimum x, which is the -x end of the start piece.
            diff.x = baseNode.meshComponent.mesh.MinCoord().x;
            Vector3d currentOrigin = (trackball.MaxCoord() + trackball.MinCoord()) / 2;
            Vector3d shift = (diff - currentOrigin);
            Matrix4d shifting = Matrix4d.TranslationMatrix(shift);
            // Translating by target minus the ball's box centre puts that centre on the target;
            // scaling is done first so this shift is not itself scaled.
            trackball.Transform(shifting);
            this.Refresh();

            #region arrange loops
            //arrange loops
            foreach (ModelGraphEdge edge in loop[0].edges)
            {
                ModelGraphEdge ee = edge as ModelGraphEdge;
                ModelGraphNode adjNode = (ee.conntectingNodes[0] == loop[0] ? ee.conntectingNodes[1] : ee.conntectingNodes[0]);
                // The face index is read from whichever end of the edge is the start piece. Only a
                // non-base neighbour touching the start piece's face 1 becomes the second piece,
                // which fixes the direction of travel.
                int faceIndex = (ee.conntectingNodes[0] == loop[0] ? ee.faceIndex[0] : ee.faceIndex[1]);

                if ((!adjNode.name.Contains("base")) && (faceIndex == 1))
                {
                    loop.Add(adjNode);
                    loopEdges.Add(edge as ModelGraphEdge);
                    break;
                }
            }

            // Greedy walk: i advances as each piece is consumed while loop grows, so the walk
            // stops when the last added piece has no unvisited non-base neighbour. The first
            // qualifying edge in each node's edge order wins, which keeps the invariant that
            // loopEdges[k] joins loop[k] and loop[k + 1].
            for (int i = 1; i < loop.Count; )
            {
                ModelGraphNode node = loop[i++];
                foreach (ModelGraphEdge edge in node.edges)
                {
                    ModelGraphEdge ee = edge as ModelGraphEdge;
                    ModelGraphNode adjNode = (ee.conntectingNodes[0] == node ? ee.conntectingNodes[1] : ee.conntectingNodes[0]);

                    if ((!adjNode.name.Contains("base")) && (!loop.Contains(adjNode)))
                    {
                        loop.Add(adjNode);
                        loopEdges.Add(edge as ModelGraphEdge);
                        break;
                    }
                }
            }

            // The closing edge from the last piece back to the start becomes loopEdges[n - 1], so
            // the modulo-n index arithmetic below treats the cycle as closed.
            foreach (ModelGraphEdge edge in loop[loop.Count - 1].edges)
            {
                ModelGraphEdge ee = edge as ModelGraphEdge;
                if (ee.conntectingNodes.Contains(loop[0]))
                {
                    loopEdges.Add(ee);
                    break;
                }
            }
            #endregion

            // A closed cycle of n pieces has n edges; 6 pieces give 5 walk edges plus 1 closing
            // edge. If no closing edge was found the counts differ by one and the method stops
            // here, with the ball already loaded and placed.
            if (loopEdges.Count != loop.Count)
            {
                MessageBox.Show("Wrong loop!");
                return;
            }
            else
            {

                #region arrange offsets
                //determine axis and offsets
                Vector3d curPos = (trackball.MaxCoord() + trackball.MinCoord()) / 2;
                // The extents of the first matching arc piece become the reference size for the
                // circular paths.
                Vector3d offset = new Vector3d();
                Vector3d baseSize = new Vector3d();

                n = loop.Count;

                //however find base offset
                for (int k = 0; k < n; k++)
                {
                    ModelGraphNode nn = loop[k];
                    // The first arc whose outgoing edge has faceIndex[0] below 5 (a side face
                    // rather than 5 or 6) supplies the extents; faceIndex[0] is read whichever end
                    // the arc is.
                    if ((nn.name.Contains("arc")) && (loopEdges[k].faceIndex[0] < 5))
                    {
                        offset = nn.meshComponent.mesh.MaxCoord() - nn.meshComponent.mesh.MinCoord();
                        break;
                    }
                }
                for (int k = 0; k < n; k++)
                {
                    ModelGraphNode nn = loop[k];

                    if (nn.name.Contains("upplane"))
                    {
                        baseSize = nn.meshComponent.mesh.MaxCoord() - nn.meshComponent.mesh.MinCoord();
                        break;
                    }
                }

                //make a small ball
                double off = Math.Min(offset[0] , offset[2]);
                // off keeps two thirds of the smaller horizontal arc extent: extents 3 × 1 × 1.5
                // give a minimum of 1.5, then 1.0. It is the radius of the flat arc path.
                off -= off / 3;
                // baseS is the smaller of the same arc's x and y extents, 1 in that example. It
                // becomes the radius for turns on upplane pieces and the basis of their
                // quarter-circle length.
                double baseS = Math.Min(offset[0], offset[1]);
                #endregion

                // For each piece, edge1 is the outgoing edge to loop[k + 1] and edge2 the incoming
                // one; (k - 1 + n) % n makes piece 0 use the closing edge, e.g. index 5 when n is
                // 6.
                for (int k = 0; k < n; k++)
                {
                    ModelGraphNode nn = loop[k];
                    ModelGraphEdge edge1 = loopEdges[k];
                    ModelGraphEdge edge2 = loopEdges[(k - 1 + n) % n];

                    //node index
                    int n1 = (edge1.conntectingNodes[0] == nn ? edge1.faceIndex[0] : edge1.faceIndex[1]);
                    // n1 is the exit face and n2 the entry face, each read from nn's own end of
                    // its edge.
                    int n2 = (edge2.conntectingNodes[0] == nn ? edge2.faceIndex[0] : edge2.faceIndex[1]);

                    // Only the magnitude and sign of pNeg1 matter below: the magnitude minus one
                    // selects the axis 0–2 of the straight-line step and the sign selects its
                    // direction.
                    int pNeg1 = MapPostivieToNeg(n1);
                    int pNeg2 = MapPostivieToNeg(n2);

                    //single thickness
                    int index = Math.Abs(pNeg2) - 1;

                    // These defaults hold when the piece is neither upplane nor arc: full extents,
                    // the y extent as height, the top y as reference height, and an upward drift.
                    Vector3d diffBig = nn.meshComponent.mesh.MaxCoord() - nn.meshComponent.mesh.MinCoord();
                    double Height = nn.meshComponent.mesh.MaxCoord().y - nn.meshComponent.mesh.MinCoord().y;
                    double refHeight = nn.meshComponent.mesh.MaxCoord().y;
                    double direc = 1;

                    Vector3d shiftingDirec = new Vector3d();
                    Vector3d center = new Vector3d();

                    //minor offset
                    double add = off;
                    // rotType picks the motion: 0 is straight steps, 1 a horizontal circle with
                    // vertical drift, 2 a circle in a vertical plane. heiType picks both the spin
                    // axis and the height axis: 0 is y, 1 is z, 2 is x. type false reverses the
                    // spin, theta is the start angle on the circle and abs the sign of the sweep.
                    int rotType = 0;
                    int heiType = 0;
                    bool type = true;
                    double theta = 0;
                    int abs = 1;


                    //determine rotation & shift & refheight
                    if (nn.name.Contains("upplane"))
                    {
                        // An upplane piece turns the ball over its top edge in a vertical plane.
                        rotType = 2;

                        //normal
                        if (((n1 < 5) && (n1 % 2 == 0)) || ((n2 < 5) && (n2 % 2 == 0)))
                        {
                            // An entry or exit on face 2 or 4 (the z sides) selects a circle in
                            // the y-z plane about x, and the radius switches to baseS. Because the
                            // even test runs first, a pair such as 2 with 1 lands here. For pairs
                            // with face 6 the centre sits at the top y, mid x and the z side named
                            // by the pair.
                            heiType = 2;
                            if ((n2 == 4 && n1 == 6) || (n2 == 6 && n1 == 4))
                            {
                                center = new Vector3d((nn.meshComponent.mesh.MinCoord().x + nn.meshComponent.mesh.MaxCoord().x) / 2, nn.meshComponent.mesh.MaxCoord().y, nn.meshComponent.mesh.MaxCoord().z);
                            }
                            else if ((n2 == 2 && n1 == 6) || (n2 == 6 && n1 == 2))
                            {
                                center = new Vector3d((nn.meshComponent.mesh.MinCoord().x + nn.meshComponent.mesh.MaxCoord().x) / 2, nn.meshComponent.mesh.MaxCoord().y, nn.meshComponent.mesh.MinCoord().z);
                            }

                            if ((n2 == 6 && n1 == 4) || (n2 == 2 && n1 == 6))
                            {
                                type = false;
                            }
                            if (n2 == 2 && n1 == 6) theta = 1.5 * Math.PI;
                            if (n2 == 6 && n1 == 2) abs = -1;

                            add = baseS;
                        }
                        //odd
                        else if (((n1 < 5) && (n1 % 2 != 0)) || ((n2 < 5) && (n2 % 2 != 0)))
                        {
                            // Odd faces 1 or 3 (the x sides) select a circle in the x-y plane
                            // about z. For pairs with face 6 it is centred at the top y, mid z and
                            // the max or min x side, and the radius stays off.
                            heiType = 1;
                            if ((n2 == 1 && n1 == 6) || (n2 == 6 && n1 == 1))
                            {
                                center = new Vector3d(nn.meshComponent.mesh.MaxCoord().x, nn.meshComponent.mesh.MaxCoord().y, (nn.meshComponent.mesh.MinCoord().z + nn.meshComponent.mesh.MaxCoord().z) / 2);
                            }
                            else if ((n2 == 3 && n1 == 6) || (n2 == 6 && n1 == 3))
                            {
                                center = new Vector3d(nn.meshComponent.mesh.MinCoord().x, nn.meshComponent.mesh.MaxCoord().y, (nn.meshComponent.mesh.MinCoord().z + nn.meshComponent.mesh.MaxCoord().z) / 2);
                            }

                            if ((n2 == 6 && n1 == 3) || (n2 == 1 && n1 == 6))
                            {
                                type = false;
                            }
                            if (n2 == 3 && n1 == 6) theta = 1.5 * Math.PI;
                            if (n2 == 6 && n1 == 3) abs = -1;
                        }
                    }
                    else if (nn.name.Contains("arc"))
                    {
                        // An arc piece with both faces among 1–4 turns the ball around the corner
                        // shared by those two faces, at mid height. The centre table fits face 1 =
                        // +x, 2 = -z, 3 = -x, 4 = +z, so faces 1 and 2 share the corner (max x,
                        // min z).
                        rotType = 1;
                        //standard

                        if ((n2 == 1 && n1 == 2) || (n2 == 2 && n1 == 1))
                        {
                            center = new Vector3d(nn.meshComponent.mesh.MaxCoord().x, (nn.meshComponent.mesh.MinCoord().y + nn.meshComponent.mesh.MaxCoord().y) / 2, nn.meshComponent.mesh.MinCoord().z);
                        }
                        else if ((n2 == 2 && n1 == 3) || (n2 == 3 && n1 == 2))
                        {
                            center = new Vector3d(nn.meshComponent.mesh.MinCoord().x, (nn.meshComponent.mesh.MinCoord().y + nn.meshComponent.mesh.MaxCoord().y) / 2, nn.meshComponent.mesh.MinCoord().z);
                        }
                        else if ((n2 == 3 && n1 == 4) || (n2 == 4 && n1 == 3))
                        {
                            center = new Vector3d(nn.meshComponent.mesh.MinCoord().x, (nn.meshComponent.mesh.MinCoord().y + nn.meshComponent.mesh.MaxCoord().y) / 2, nn.meshComponent.mesh.MaxCoord().z);
                        }
                        else if ((n2 == 4 && n1 == 1) || (n2 == 1 && n1 == 4))
                        {
                            center = new Vector3d(nn.meshComponent.mesh.MaxCoord().x, (nn.meshComponent.mesh.MinCoord().y + nn.meshComponent.mesh.MaxCoord().y) / 2, nn.meshComponent.mesh.MaxCoord().z);
                        }

                        // Pairs whose entry face is the one after the exit face in the cycle
                        // 1→2→3→4→1 spin the other way.
                        if ((n2 == 2 && n1 == 1) || (n2 == 3 && n1 == 2) || (n2 == 4 && n1 == 3) || (n2 == 1 && n1 == 4)) type = false;
                        if (n2 == 4 && n1 == 3)
                        {
                            theta = 0.5 * Math.PI;
                        }
                        if (n2 == 3 && n1 == 4)
                        {
                            theta = -1 * Math.PI;
                            abs = -1;
                        }

                        if (n2 == 2 && n1 == 3)
                        {
                            theta = 0.5 * Math.PI;
                            abs = -1;
                        }
                        // Traced for entry 3 and exit 2: theta 0 and abs 1 put the first point at
                        // (min x, min z + add), beside face 3. After steps of π/20 the point
                        // approaches (min x + add, min z), beside face 2.
                        if (n2 == 3 && n1 == 2)
                        {
                            theta = 0;
                        }
                        if (n2 == 2 && n1 == 1)
                        {
                            theta = 1.5 * Math.PI;
                        }
                        if (n2 == 1 && n1 == 2)
                        {
                            theta = 0;
                            abs = -1;
                        }
                        if (n2 == 4 && n1 == 1)
                        {
                            theta = -0.5 * Math.PI;
                            abs = -1;
                        }
                        if (n2 == 1 && n1 == 4)
                        {
                            theta = Math.PI;
                        }

                        if (n1 > 4 || n2 > 4)
                        {
                            // If either face is 5 or 6 the arc is a vertical turn. The centre lies
                            // on the piece's bottom edge (min y) beside the side face named in the
                            // pair, and the radius stays off.
                            rotType = 2;

                            //normal
                            if (((n1 < 5) && (n1 % 2 == 0)) || ((n2 < 5) && (n2 % 2 == 0)))
                            {
                                heiType = 2;
                                if ((n2 == 5 && n1 == 4) || (n2 == 4 && n1 == 5))
                                {
                                    center = new Vector3d((nn.meshComponent.mesh.MinCoord().x + nn.meshComponent.mesh.MaxCoord().x) / 2, nn.meshComponent.mesh.MinCoord().y, nn.meshComponent.mesh.MaxCoord().z);
                                }
                                else if ((n2 == 5 && n1 == 2) || (n2 == 2 && n1 == 5))
                                {
                                    center = new Vector3d((nn.meshComponent.mesh.MinCoord().x + nn.meshComponent.mesh.MaxCoord().x) / 2, nn.meshComponent.mesh.MinCoord().y, nn.meshComponent.mesh.MinCoord().z);
                                }

                                if ((n2 == 5 && n1 == 2) || (n2 == 4 && n1 == 5))
                                {
                                    type = false;
                                }

                                if ((n2 == 5 && n1 == 4)) theta = 1.5 * Math.PI;
                                if ((n2 == 4 && n1 == 5)) abs = -1; 
                                if ((n2 == 5 && n1 == 2)) 
                                {
                                    theta = 0.5 * Math.PI;
                                    abs = -1; 
                                }
                            }
                            //odd
                            else if (((n1 < 5) && (n1 % 2 != 0)) || ((n2 < 5) && (n2 % 2 != 0)))
                            {
                                heiType = 1;
                                if ((n2 == 5 && n1 == 1) || (n2 == 1 && n1 == 5))
                                {
                                    center = new Vector3d(nn.meshComponent.mesh.MaxCoord().x, nn.meshComponent.mesh.MinCoord().y, (nn.meshComponent.mesh.MinCoord().z + nn.meshComponent.mesh.MaxCoord().z) / 2);
                                }
                                else if ((n2 == 5 && n1 == 3) || (n2 == 3 && n1 == 5))
                                {
                                    center = new Vector3d(nn.meshComponent.mesh.MinCoord().x, nn.meshComponent.mesh.MinCoord().y, (nn.meshComponent.mesh.MinCoord().z + nn.meshComponent.mesh.MaxCoord().z) / 2);
                                }

                                if ((n2 == 5 && n1 == 1) || (n2 == 3 && n1 == 5))
                                {
                                    type = false;
                                }
                            }


                        }

                        // For arc pieces only: if the previous piece's top is higher than this
                        // one's, the per-step height change goes downward. This compares the
                        // components' own MaxCoord rather than their meshes'.
                        if (loop[(k - 1 + n) % n].meshComponent.MaxCoord().y > nn.meshComponent.MaxCoord().y)
                            direc = -1;
                    }

                    #region correct heiType
                    // Height and refHeight follow the height axis. Halving makes angleDis = Height
                    // / res the per-step drift: a y extent of 2 with res 10 gives 0.1 per step and
                    // 1.0 over the piece.
                    if (heiType == 1)
                    {
                        refHeight = nn.meshComponent.mesh.MaxCoord().z;
                        Height = nn.meshComponent.mesh.MaxCoord().z - nn.meshComponent.mesh.MinCoord().z;
                    }
                    else if (heiType == 2)
                    {
                        refHeight = nn.meshComponent.mesh.MaxCoord().x;
                        Height = nn.meshComponent.mesh.MaxCoord().x - nn.meshComponent.mesh.MinCoord().x;

                    }
                    Height /= 2;
                    #endregion

                    // Unit step along the axis chosen by pNeg1, so pNeg1 = -3 gives (0, 0, -1);
                    // objSize is the piece's extent on that axis.
                    Vector3d dis = new Vector3d();
                    int n0 = Math.Abs(pNeg1) - 1;
                    dis[n0] = 1;
                    if (pNeg1 < 0)
                        dis[n0] = -1;
                    double objSize = Math.Abs(diffBig[n0]);

                    //correction
                    if (rotType == 0)
                    {
                        // Straight pieces travel 80% of their extent. Circular types use
                        // quarter-circle lengths instead: π·off/2 halved for flat arcs and
                        // π·baseS/2 for vertical turns. Only rotType 0 later moves by this dis
                        // step; the others recompute each move from the circle.
                        objSize *= 0.8;
                    }
                    if (rotType == 1)
                    {
                        objSize = Math.PI * off / 2;
                        objSize *= 0.5;
                    }
                    if (rotType == 2)
                    {
                        objSize = Math.PI * baseS / 2;
                    }

                    // res is the number of steps per piece: 10 for flat arcs, 8 straight, 6
                    // vertical. Since angle = π/(2·res), the res spins add up to a quarter turn,
                    // e.g. 15° each for res 6. A straight example: extent 5 gives objSize 4 and 8
                    // steps of 0.5.
                    int res = 10;
                    if (rotType == 0)
                        res = 8;
                    if (rotType == 2)
                        res = 6;
                    double disP = objSize / res;

                    double angle = Math.PI / res / 2;
                    double angleDis = Height / res;
                    dis *= disP;
                    Matrix4d translation = Matrix4d.TranslationMatrix(dis);

                    int iteration = 10;
                    //for 0.0 rotation
                    if (rotType == 0)
                    {
                        // Before a straight piece the ball moves only in y, so its centre height
                        // equals the piece's top: centre y 1.2 with top 1.0 gives a shift of (0,
                        // -0.2, 0). curPos is recomputed after each placement so later steps start
                        // from the real position.
                        diff = (nn.meshComponent.mesh.MaxCoord() + nn.meshComponent.mesh.MinCoord()) / 2;
                        diff -= curPos;
                        diff[1] = refHeight - curPos.y;
                        diff[0] = 0;
                        diff[2] = 0;
                        translation = Matrix4d.TranslationMatrix(diff);
                        trackball.Transform(translation);
                        curPos = (trackball.MaxCoord() + trackball.MinCoord()) / 2;
                        this.Refresh();
                    }

                    //for circle adjustment
                    if (heiType == 2)
                    {
                        // For x-axis turns the ball first slides along x only, to the piece's min
                        // x, so the vertical circle starts at that end.
                        diff = (nn.meshComponent.mesh.MaxCoord() + nn.meshComponent.mesh.MinCoord()) / 2;
                        diff[0] = nn.meshComponent.mesh.MinCoord().x - curPos.x;
                        diff[1] = 0;
                        diff[2] = 0;
                        translation = Matrix4d.TranslationMatrix(diff);
                        trackball.Transform(translation);
                        curPos = (trackball.MaxCoord() + trackball.MinCoord()) / 2;
                        this.Refresh();
                    }


                    // Restores the straight step matrix, because the placement steps above reused
                    // translation.
                    translation = Matrix4d.TranslationMatrix(dis);
                    Matrix4d rotation = new Matrix4d();

                    //rotation
                    //normal x
                    if (heiType == 0)
                    {
                        // The spin is about y for heiType 0, about z for 1 and about x otherwise.
                        // type false swaps the signs of the sine entries (the transpose), which
                        // reverses the direction.
                        rotation[0, 0] = Math.Cos(angle);
                        rotation[0, 2] = -1 * Math.Sin(angle);
                        rotation[2, 0] = Math.Sin(angle);

                        if (type == false)
                        {
                            rotation[0, 2] = Math.Sin(angle);
                            rotation[2, 0] = -1 * Math.Sin(angle);
                        }

                        rotation[2, 2] = Math.Cos(angle);
                        rotation[1, 1] = 1;
                    }
                    else if (heiType == 1)
                    {
                        rotation[0, 0] = Math.Cos(angle);
                        rotation[0, 1] = -1 * Math.Sin(angle);
                        rotation[1, 0] = Math.Sin(angle);
                        if (type == false)
                        {
                            rotation[0, 1] = Math.Sin(angle);
                            rotation[1, 0] = -1 * Math.Sin(angle);
                        }
                        rotation[1, 1] = Math.Cos(angle);
                        rotation[2, 2] = 1;
                    }
                    else
                    {
                        rotation[1, 1] = Math.Cos(angle);
                        rotation[1, 2] = -1 * Math.Sin(angle);
                        rotation[2, 1] = Math.Sin(angle);
                        if (type == false)
                        {
                            rotation[1, 2] = Math.Sin(angle);
                            rotation[2, 1] = -1 * Math.Sin(angle);
                        }
                        rotation[2, 2] = Math.Cos(angle);
                        rotation[0, 0] = 1;
                    }
                    rotation[3, 3] = 1;

                    
                    Vector3d tmp = new Vector3d();
                    int t = 0;
                    Vector3d tt = new Vector3d();
                    double step = 0.0001;
                    // Each of the res steps moves the ball and, for circular types, spins it one
                    // angle step through TransformCenter. It then recomputes curPos from the
                    // ball's box and redraws. There is no sleep, so the speed depends on
                    // rendering.
                    while (t < res)
                    {
                        switch (rotType)
                        {
                            case (0):
                                trackball.Transform(translation);
                                break;
                            case (1):
                                // The target lies on a horizontal circle of radius add about
                                // centre, at parameter theta + abs·angle·t. Its y moves one
                                // angleDis up or down from the current height each step, so the
                                // path is a helix segment.
                                tmp = new Vector3d(center[0] + add * Math.Sin(theta + abs * angle * t), curPos[1] + direc * angleDis, center[2] + add * Math.Cos(theta + abs * angle * t));
                                dis = tmp - curPos;
                                translation = Matrix4d.TranslationMatrix(dis);
                                trackball.Transform(translation);
                                trackball.TransformCenter(rotation);
                                break;
                            case (2):
                                if (heiType == 1)
                                {
                                    // The circle lies in the x-y plane at 1.5 times the radius,
                                    // keeping the current z.
                                    tmp = new Vector3d(center[0] + add * Math.Cos(theta + abs * angle * t) * 1.5, center[1] + add * Math.Sin(theta + abs * angle * t) * 1.5, curPos[2]);
                                }
                                else
                                {
                                    if (nn.name.Contains("arc"))
                                    {
                                        // Vertical arc: the circle lies in the y-z plane with
                                        // radius add, keeping the current x.
                                        tmp = new Vector3d(curPos[0], center[1] + add * Math.Cos(theta + abs * angle * t), center[2] + add * Math.Sin(theta + abs * angle * t));
                                    }
                                    else
                                    {
                                        // Upplane over the x side: the circle lies in y-z at 1.5
                                        // times baseS while x advances by angleDis each step.
                                        tmp = new Vector3d(curPos[0] + angleDis, center[1] + add * Math.Cos(theta + abs * angle * t) * 1.5, center[2] + add * Math.Sin(theta + abs * angle * t) * 1.5);
                                    }
                                }
                                // Moving by target minus current centre lands the ball's box
                                // centre on the target.
                                dis = tmp - curPos;
                                translation = Matrix4d.TranslationMatrix(dis);
                                trackball.Transform(translation);
                                trackball.TransformCenter(rotation);
                                break;
                        }

                        curPos = (trackball.MaxCoord() + trackball.MinCoord()) / 2;
                        t++;

                        this.Refresh();

                    }
                }
            }
        }

        //single node unbalanced case
        private void BalanceHeight()
        {
            ModelGraph g = this.modelGraph;
            List<ModelGraphNode> posNodes = new List<ModelGraphNode>();
            List<ModelGraphNode> negNodes = new List<ModelGraphNode>();

            foreach (ModelGraphNode node in this.modelGraph.graphNodes)
            {
                // A leaf piece (one edge) whose only neighbour sits at a higher level is collected
                // by the sign of its level; level-0 leaves are skipped. The lists are only
                // counted, and any hit runs CorrectGraph over the whole graph.
                if (node.edges.Count == 1 && node.adjNodes[0].level > node.level)
                {
                    if (node.level > 0)
                        posNodes.Add(node);
                    else if (node.level < 0)
                        negNodes.Add(node);

                }
            }

            if (posNodes.Count > 0 || negNodes.Count > 0)
                CorrectGraph();
        }

        /// <summary>
        /// Shifts all levels so the lowest is 0. For each leaf that is above level 0 but below its
        /// neighbour, it inserts lev clones of the neighbour, each offset one thickness further,
        /// and moves the leaf to the end of that chain. Nodes, edges and meshComponents grow while
        /// the leaf's original edge is removed; the whole model is lifted at the end if a moved
        /// leaf dropped below y = 0.
        /// </summary>
        public void CorrectGraph()
        {
            ModelGraph g = this.modelGraph;
            // TransZ starts at 0 and keeps the lowest bottom y among corrected leaves, so only a
            // negative value triggers the final lift.
            double TransZ = 0;
            List<ModelGraphNode> toCorrect = new List<ModelGraphNode>();

            //first find the minimal level
            int min = 0;
            foreach (ModelGraphNode node in modelGraph.graphNodes)
            {
                ModelGraphNode nn = node as ModelGraphNode;
                // min starts at 0, so it ends at or below 0. Subtracting it makes the lowest level
                // 0: {-2, 0, 1} becomes {0, 2, 3}, and levels are untouched when none is negative.
                min = (min < nn.level) ? min : nn.level;
            }
            foreach (ModelGraphNode node in modelGraph.graphNodes)
            {
                ModelGraphNode nn = node as ModelGraphNode;
                nn.level -= min;
            }


            //first find all node's level which is not zero and has one edge
            foreach (ModelGraphNode node in modelGraph.graphNodes)
            {
                ModelGraphNode nn = node as ModelGraphNode;
                // Candidates are taken after renormalising, so level 0 is the lowest piece and is
                // excluded.
                if (nn.edges.Count == 1 && nn.adjNodes[0].level > nn.level && nn.level > 0)
                    toCorrect.Add(nn);
            }

            foreach (ModelGraphNode node in toCorrect)
            {
                int lev = node.level;
                ModelGraphNode adj = node.adjNodes[0];
                // adjFar is the neighbour's other neighbour, so the neighbour must have at least
                // two entries in adjNodes.
                ModelGraphNode adjFar = (adj.adjNodes[0] == node ? adj.adjNodes[1] : adj.adjNodes[0]);
                Vector3d shift = new Vector3d();
                int itera;
                //the value base, height, down move
                double heightBase = adj.meshComponent.mesh.MaxCoord().y - adj.meshComponent.mesh.MinCoord().y;
                double heightTop = adjFar.meshComponent.mesh.MaxCoord().y - adj.meshComponent.mesh.MinCoord().y;
                double thickness;
                // Worked example: heightBase 1, heightTop 3, adj centre y 0.5 and adjFar centre y
                // 2 give (2 − 3)/2 − 0.5 + 2 = 1.0, negated to -1.0. Each clone therefore sits one
                // unit lower than the previous, and names with "base" use 90%, -0.9.
                shift.y = (heightBase * 2 - heightTop) / 2 - adj.meshComponent.boundingBox.center.pos.y + adjFar.meshComponent.boundingBox.center.pos.y;
                shift[0] = shift[2] = 0;
                shift[1] = -shift[1];
                if (node.name.Contains("base"))
                    shift[1] *= 0.9;
                thickness = shift[1];

                itera = (int)(node.meshComponent.boundingBox.center.pos.y / heightBase);

                Matrix4d translation = Matrix4d.TranslationMatrix(shift);

                //shift adjacent level up
                adj.level += lev;
                //change node to 0
                node.level = 0;


                ModelGraphNode prevNode = adj;
                //iteratively add all nodes
                for (int j = 0; j < lev; j++)
                {
                    // Each clone of adj gets a numbered name prefix, its level, an empty adjNodes
                    // list, and its mesh and box moved by the current shift. The new edge sits
                    // midway between the two box centres and receives the current edge count.
                    ModelGraphNode n = adj.Clone() as ModelGraphNode;
                    n.name = "add_" + (j+1).ToString() + "_" + n.name;
                    n.level = lev - j;
                    n.adjNodes = new List<ModelGraphNode>();
                    translation = Matrix4d.TranslationMatrix(shift);
                    n.meshComponent.mesh.Transform(translation);
                    n.meshComponent.boundingBox.Transform(translation);
                    g.graphNodes.Add(n);
                    Vector3d newCenter = (n.meshComponent.boundingBox.center.pos + prevNode.meshComponent.boundingBox.center.pos) / 2;

                    ModelGraphEdge newEdge = new ModelGraphEdge(newCenter, g.graphIndex, g.graphEdges.Count);
                    newEdge.AddConnectingNode(prevNode);
                    newEdge.AddConnectingNode(n);
                    n.adjNodes.Add(prevNode);
                    prevNode.adjNodes.Add(n);
                    g.graphEdges.Add(newEdge);

                    prevNode = n;
                    // Registering the clone's component keeps it in the view's meshComponents
                    // alongside the graph node.
                    this.meshComponents.Add(n.meshComponent);


                    // Offsets grow by one thickness per clone: with thickness -1 and lev 2 the
                    // clones sit at -1 and -2 from adj.
                    shift.y = shift.y + thickness;

                    // Only after the last clone is the leaf's original edge to adj removed from
                    // both nodes, the graph and the adjacency lists; the leaf is then relinked to
                    // the last clone.
                    if (j < lev - 1)
                        continue;
                    //the node after shifting, so the last unsifting
                    //eliminate the node and its edge
                    ModelGraphEdge ee = node.edges[0];
                    adj.edges.Remove(ee);
                    node.edges.Remove(ee);
                    g.graphEdges.Remove(ee);
                    adj.adjNodes.Remove(node);
                    node.adjNodes.Remove(adj);

                    //shift the origianl back
                    //then add last node
                    shift.y = shift.y - thickness;
                    // shift.y minus thickness equals lev·thickness, so the leaf moves by the same
                    // offset as the last clone, -2 in that example.
                    translation = Matrix4d.TranslationMatrix(shift);
                    node.meshComponent.mesh.Transform(translation);
                    node.meshComponent.boundingBox.Transform(translation);
                    newCenter = (n.meshComponent.boundingBox.center.pos + node.meshComponent.boundingBox.center.pos) / 2;

                    newEdge = new ModelGraphEdge(newCenter, g.graphIndex, g.graphEdges.Count);
                    newEdge.AddConnectingNode(n);
                    newEdge.AddConnectingNode(node);
                    n.adjNodes.Add(node);
                    node.adjNodes.Add(n);
                    g.graphEdges.Add(newEdge);
                }
                
                // Reads the component's MinCoord after the move.
                TransZ = (TransZ < node.meshComponent.MinCoord().y ? TransZ : node.meshComponent.MinCoord().y);
            }

            // The redraw happens before the final lift.
            this.Refresh();
            
            //final shifting
            if (TransZ != 0)
            {
                // Lifts every node's mesh and box by -TransZ: a TransZ of -1.5 moves everything up
                // 1.5, so the lowest corrected leaf rests at y = 0.
                Matrix4d translation = Matrix4d.TranslationMatrix(new Vector3d(0, -TransZ, 0));
                foreach (ModelGraphNode node in g.graphNodes)
                {
                    ModelGraphNode nn = node as ModelGraphNode;
                    nn.meshComponent.mesh.Transform(translation);
                    nn.meshComponent.boundingBox.Transform(translation);
                }
            }
        }

        /// <summary>
        /// Counts pieces whose names contain "input" as entries and "output" as exits. One or more
        /// of each passes silently; otherwise a message names what is missing.
        /// </summary>
        public void CheckValidity()
        {
            int bEntr = 0;
            int bExit = 0;
            foreach (ModelGraphNode n in modelGraph.graphNodes)
            {
                if (n.name.Contains("input"))
                    bEntr++;
                if (n.name.Contains("output"))
                    bExit++;
            }
            if (bEntr == 0 && bExit == 0)
                MessageBox.Show("No entry & exit!");
            else if (bEntr == 0)
                MessageBox.Show("No entry!");
            else if (bExit == 0)
                MessageBox.Show("No exit!");
        }


    }
}

namespace System.Collections.Generic
{
    /// <summary>
    /// Declared internal inside System.Collections.Generic, so code in this assembly that imports
    /// that namespace sees it without another using.
    /// </summary>
    class Pair<T1,T2>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }
        public Pair(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public override bool Equals(object obj)
        {
            Pair<T1, T2> pair = obj as Pair<T1, T2>;
            if(pair==null) return false;
            // Equality ignores order: (a, b) equals (b, a) when the items cross-match through each
            // item's Equals. A null argument, or a Pair of other type arguments, is unequal.
            if(pair.Item1.Equals(this.Item1)&&pair.Item2.Equals(this.Item2)) return true;
            if(pair.Item1.Equals(this.Item2)&&pair.Item2.Equals(this.Item1)) return true;
            else return false;

        }
    }
}
