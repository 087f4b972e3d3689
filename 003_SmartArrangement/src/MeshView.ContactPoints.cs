/*
 * Builds and edits contact data for the model graph shown in this OpenGL control.
 * UpdateContactPoint places an edge's contact at the mean of four bounding-box corners of one of
 * its two nodes. The node and corners come from a table keyed on the pair of node types and on how
 * the two boxes sit relative to each other. AddAEdge and DeleteAEdge create or remove a Contact
 * between exactly two selected components. FindGroundTouching flags components lying at the
 * model's lowest height, and BuildMetaComponents merges same-named components into parents that
 * take that flag from their kids.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using Tao.Platform.Windows;
using System.Drawing;
using MyGeometry;
using System.Linq;

namespace SmartArrangement
{
    /// <summary>
    /// A container for all the mesh/3D model related things.
    /// </summary>
    public partial class MeshView : SimpleOpenGlControl
    {
        public delegate void OnPickingHandler(object sender, int index);

        public enum EnumOperationMode
        {
            Viewing, FitCircle3D, SpecifyContacts, ComponentGrouping, Picking, Sketching, AddRelationGraphEdge, AddEraseSlotPoints, SelectCuboidMeshComponent, AssignTouchingConstraint, Deformation,
            UpdateContact
        }

        public interface IMeshDisplay
        {
            void Display();
            void SetData();
        }

        /// <summary>
        /// Static, so one value is shared by every MeshView; the colour and material tables below
        /// are shared the same way and start out null.
        /// </summary>
        public static int DEFAULTCOLORINDEX = 10;

        public static System.Drawing.Color[] colorMall = null;
        public static float[][] materialMall = null;

        static int iCOLORINDEX = 0;

        /// <summary>
        /// parition data
        /// </summary>
        #region 
        public static int[][] vocabulary = null;
        public static float[][] kmeanscntrs = null; // kmeans centroids
        public static Dictionary<string, int> objfile2vocindexlookupmap = null; // this maps the objfile to its corresponding vocabulary index
        public static Dictionary<int, string> index2imgfilelookupmap = null; // this maps the image index to the original image file name
        #endregion

        /// <summary>
        /// graph database
        /// </summary>
        #region
        public static Dictionary<string, int> graphlookupmap = null; // this gets the graph node index from the object file name
        /// <summary>
        /// Keyed by string like graphlookupmap, but holds the ComponentGraphNode itself rather than
        /// an index.
        /// </summary>
        public static Dictionary<string, ComponentGraphNode> graphnodelookupmap = null;
        public static int[] topmatches = null;
        #endregion

        // spatial graphs
        public static List<ComponentGraph> spatialgraphs = null;

        /// <summary>
        /// grid part
        /// </summary>
        #region
        static double gridWidth = 2.0;
        #endregion

        /// <summary>
        /// The tables in UpdateContactPoint handle node types 0 through 10 only; a pair involving
        /// any other type matches no rule.
        /// </summary>
        public static int MAXNODETYPE = 14;

        /// <summary>
        /// Sets c.pos for an edge between nodes A and B. A first table, keyed on A's type and then
        /// B's type, picks the node that carries the contact and a corner code from 0 to 5. If it
        /// finds nothing, a mirrored table keyed on B's type is tried. The code selects four
        /// corners of that node's points3, and their mean becomes c.pos. If neither table matches,
        /// "Wrong match!" is reported and c.pos keeps its old value.
        /// </summary>
        public void UpdateContactPoint(ModelGraphEdge c)
        {

            // Only the first two connecting nodes are used, and their order decides which table is
            // tried first.
            ModelGraphNode A = c.conntectingNodes[0];
            ModelGraphNode B = c.conntectingNodes[1];

            int nodeTypeA = A.nodeType;
            int nodeTypeB = B.nodeType;
            ModelGraphNode node = null;
            // -1 means no rule has matched yet. Every branch that sets point also sets node, so
            // point stays -1 exactly when node stays null.
            int point = -1;



            // A-first table. Example: A type 4 and B type 0 give node A with code 5, whatever the
            // box positions.
            switch (nodeTypeA)
            {
                case 0:
                    switch (nodeTypeB)
                    {
                        case 1:
                            // For an A type 0 / B type 1 edge, A carries the contact only when its
                            // corner 6 is lower than B's. It then gets code 1 when its centre x is
                            // greater than B's and code 3 otherwise, so equal x gives 3. If A is
                            // not lower, the mirrored table gives B code 5 when B's corner 6 is
                            // lower. Equal heights match neither table.
                            if (A.meshComponent.boundingBox.points3[6].pos.y < B.meshComponent.boundingBox.points3[6].pos.y)
                            {

                                node = A;
                                if (A.meshComponent.boundingBox.center.pos.x > B.meshComponent.boundingBox.center.pos.x)
                                    point = 1;
                                else
                                    point = 3;
                            }
                            break;
                    }
                    break;
                case 1:
                    switch (nodeTypeB)
                    {
                        case 2:
                            node = A;
                            point = 4;
                            break;
                        case 0:
                            if (A.meshComponent.boundingBox.points3[6].pos.y < B.meshComponent.boundingBox.points3[6].pos.y)
                            {

                                node = A;
                                point = 5;

                            }
                            break;
                    }
                    break;
                // Type 2 as A has no rule here. Such pairs can only match through the mirrored
                // table, with B of type 1, 3 or 8.
                case 2:
                    // all remain
                    break;
                case 3:
                    switch (nodeTypeB)
                    {
                        case 2:
                            node = A;
                            point = 5;
                            break;
                    }
                    break;
                case 4:
                    switch (nodeTypeB)
                    {
                        case 0:
                            node = A;
                            point = 5;
                            break;
                        case 5:
                            node = A;
                            point = 4;
                            break;
                    }
                    break;
                case 5:
                    switch (nodeTypeB)
                    {
                        case 1:
                            // The comparisons are strict. If both centres have the same x, neither
                            // branch runs and point stays -1. This pair has no mirrored rule, so
                            // the call ends as a wrong match.
                            if (A.meshComponent.boundingBox.center.pos.x < B.meshComponent.boundingBox.center.pos.x)
                            {
                                node = A;
                                point = 3;
                            }
                            else if (A.meshComponent.boundingBox.center.pos.x > B.meshComponent.boundingBox.center.pos.x)
                            {
                                node = A;
                                point = 1;
                            }
                            break;
                    }
                    break;
                case 6:
                    switch (nodeTypeB)
                    {
                        case 3:
                            // Same tie behaviour as the 5/1 rule, but the centres are compared
                            // along z and the codes are 2 or 0.
                            if (A.meshComponent.boundingBox.center.pos.z < B.meshComponent.boundingBox.center.pos.z)
                            {
                                node = A;
                                point = 2;
                            }
                            else if (A.meshComponent.boundingBox.center.pos.z > B.meshComponent.boundingBox.center.pos.z)
                            {
                                node = A;
                                point = 0;
                            }
                            break;
                    }
                    break;
                case 7:
                    switch (nodeTypeB)
                    {
                        case 3:
                            if (A.meshComponent.boundingBox.center.pos.x < B.meshComponent.boundingBox.center.pos.x)
                            {
                                node = A;
                                point = 3;
                            }
                            else if (A.meshComponent.boundingBox.center.pos.x > B.meshComponent.boundingBox.center.pos.x)
                            {
                                node = A;
                                point = 1;
                            }
                            break;
                    }
                    break;
                case 8:
                    switch (nodeTypeB)
                    {
                        case 1:
                            node = A;
                            point = 0;
                            break;
                        case 2:
                            node = A;
                            point = 4;
                            break;
                    }
                    break;
                case 9:
                    switch (nodeTypeB)
                    {
                        case 7:
                            if (A.meshComponent.boundingBox.center.pos.z < B.meshComponent.boundingBox.center.pos.z)
                            {
                                node = A;
                                point = 2;
                            }
                            else if (A.meshComponent.boundingBox.center.pos.z > B.meshComponent.boundingBox.center.pos.z)
                            {
                                node = A;
                                point = 0;
                            }
                            break;
                    }
                    break;
                case 10:
                    switch (nodeTypeB)
                    {
                        case 6:
                            if (A.meshComponent.boundingBox.center.pos.x < B.meshComponent.boundingBox.center.pos.x)
                            {
                                node = A;
                                point = 3;
                            }
                            else if (A.meshComponent.boundingBox.center.pos.x > B.meshComponent.boundingBox.center.pos.x)
                            {
                                node = A;
                                point = 1;
                            }
                            break;
                    }
                    break;
            }

            // Mirrored table: each rule is one of the A-first rules with the roles swapped, so the
            // contact lands on B. Example: A type 0 and B type 4 match nothing above, because type
            // 0 only pairs with B type 1, but here they give node B with code 5.
            if (point == -1)
            {

                switch (nodeTypeB)
                {
                    case 0:
                        if (nodeTypeA == 1)
                        {
                            if (B.meshComponent.boundingBox.points3[6].pos.y < A.meshComponent.boundingBox.points3[6].pos.y)
                            {

                                node = B;
                                if (B.meshComponent.boundingBox.center.pos.x > A.meshComponent.boundingBox.center.pos.x)
                                    point = 1;
                                else
                                    point = 3;
                            }
                        }
                        break;
                    case 1:
                        if (nodeTypeA == 2)
                        {
                            node = B;
                            point = 4;

                        }
                        else if (nodeTypeA == 0)
                        {
                            if (B.meshComponent.boundingBox.points3[6].pos.y < A.meshComponent.boundingBox.points3[6].pos.y)
                            {
                                node = B;
                                point = 5;
                            }

                        }
                        break;
                    case 2:
                        // all remain
                        break;
                    case 3:
                        if (nodeTypeA == 2)
                        {
                            node = B;
                            point = 5;

                        }
                        break;
                    case 4:
                        if (nodeTypeA == 0)
                        {
                            node = B;
                            point = 5;
                        }
                        else if (nodeTypeA == 5)
                        {
                            node = B;
                            point = 4;

                        }
                        break;
                    case 5:
                        if (nodeTypeA == 1)
                        {
                            if (B.meshComponent.boundingBox.center.pos.x < A.meshComponent.boundingBox.center.pos.x)
                            {
                                node = B;
                                point = 3;
                            }
                            else if (B.meshComponent.boundingBox.center.pos.x > A.meshComponent.boundingBox.center.pos.x)
                            {
                                node = B;
                                point = 1;
                            }
                        }
                        break;
                    case 6:
                        if (nodeTypeA == 3)
                        {
                            if (B.meshComponent.boundingBox.center.pos.z < A.meshComponent.boundingBox.center.pos.z)
                            {
                                node = B;
                                point = 2;
                            }
                            else if (B.meshComponent.boundingBox.center.pos.z > A.meshComponent.boundingBox.center.pos.z)
                            {
                                node = B;
                                point = 0;
                            }
                        }
                        break;
                    case 7:
                        if (nodeTypeA == 3)
                        {
                            if (B.meshComponent.boundingBox.center.pos.x < A.meshComponent.boundingBox.center.pos.x)
                            {
                                node = B;
                                point = 3;
                            }
                            else if (B.meshComponent.boundingBox.center.pos.x > A.meshComponent.boundingBox.center.pos.x)
                            {
                                node = B;
                                point = 1;
                            }
                        }
                        break;
                    case 8:
                        if (nodeTypeA == 1)
                        {
                            node = B;
                            point = 0;

                        }
                        else if (nodeTypeA == 2)
                        {
                            node = B;
                            point = 4;

                        }
                        break;
                    case 9:
                        if (nodeTypeA == 7)
                        {
                            if (B.meshComponent.boundingBox.center.pos.z < A.meshComponent.boundingBox.center.pos.z)
                            {
                                node = B;
                                point = 2;
                            }
                            else if (B.meshComponent.boundingBox.center.pos.z > A.meshComponent.boundingBox.center.pos.z)
                            {
                                node = B;
                                point = 0;
                            }
                        }
                        break;
                    case 10:
                        if (nodeTypeA == 6)
                        {
                            if (B.meshComponent.boundingBox.center.pos.x < A.meshComponent.boundingBox.center.pos.x)
                            {
                                node = B;
                                point = 3;
                            }
                            else if (B.meshComponent.boundingBox.center.pos.x > A.meshComponent.boundingBox.center.pos.x)
                            {
                                node = B;
                                point = 1;
                            }
                        }
                        break;
                }
            }
            // No rule in either table matched. The message is shown and the method returns before
            // c.pos is touched.
            if (node == null)
            {
                Program.OutputText("Wrong match!", true);
                return;
            }


            Vector3d pos = new Vector3d(0, 0, 0);
            // point is always 0 to 5 here, because a -1 point implies a null node, which has
            // already returned.
            switch (point)
            {
                case 0:
                    pos += node.meshComponent.boundingBox.points3[0].pos;
                    pos += node.meshComponent.boundingBox.points3[1].pos;
                    pos += node.meshComponent.boundingBox.points3[2].pos;
                    pos += node.meshComponent.boundingBox.points3[3].pos;
                    // Example for code 0: corners (0,0,0), (2,0,0), (2,2,0) and (0,2,0) sum to
                    // (4,4,0), and dividing by 4 gives (1,1,0).
                    pos /= 4;



                    break;
                case 1:
                    pos += node.meshComponent.boundingBox.points3[0].pos;
                    pos += node.meshComponent.boundingBox.points3[1].pos;
                    pos += node.meshComponent.boundingBox.points3[5].pos;
                    pos += node.meshComponent.boundingBox.points3[4].pos;
                    pos /= 4;



                    break;
                case 2:
                    pos += node.meshComponent.boundingBox.points3[4].pos;
                    pos += node.meshComponent.boundingBox.points3[5].pos;
                    pos += node.meshComponent.boundingBox.points3[6].pos;
                    pos += node.meshComponent.boundingBox.points3[7].pos;
                    pos /= 4;


                    break;
                case 3:
                    pos += node.meshComponent.boundingBox.points3[2].pos;
                    pos += node.meshComponent.boundingBox.points3[3].pos;
                    pos += node.meshComponent.boundingBox.points3[6].pos;
                    pos += node.meshComponent.boundingBox.points3[7].pos;
                    pos /= 4;

                    break;
                case 4:
                    pos += node.meshComponent.boundingBox.points3[0].pos;
                    pos += node.meshComponent.boundingBox.points3[4].pos;
                    pos += node.meshComponent.boundingBox.points3[3].pos;
                    pos += node.meshComponent.boundingBox.points3[7].pos;
                    pos /= 4;

                    break;
                case 5:
                    pos += node.meshComponent.boundingBox.points3[1].pos;
                    pos += node.meshComponent.boundingBox.points3[2].pos;
                    pos += node.meshComponent.boundingBox.points3[5].pos;
                    pos += node.meshComponent.boundingBox.points3[6].pos;
                    pos /= 4;

                    break;
            }

            // Only pos is written on the edge; its connecting nodes and other fields are left as
            // they were.
            c.pos = pos;

        }

        /// <summary>
        /// Removes the contact joining the two selected components. A selection of any size other
        /// than two only shows a message. The first contact in modelGraph.contacts whose
        /// conntectingComponents hold both components is removed from each component's contacts
        /// list and from the graph. Selection order does not matter, and if no contact matches,
        /// nothing changes.
        /// </summary>
        public void DeleteAEdge()
        {
            if (selectedMeshComponents.Count != 2)
            {
                System.Windows.Forms.MessageBox.Show(" Please select two edges!");
            }
            else
            {
                // as gives null for a selected item that is not a MeshComponent.
                MeshComponent mc1 = selectedMeshComponents[0] as MeshComponent;
                MeshComponent mc2 = selectedMeshComponents[1] as MeshComponent;
                // traverse modelGraph.Contact;
                foreach (Contact cc in modelGraph.contacts)
                {
                    if (cc.conntectingComponents.Contains(mc1) && cc.conntectingComponents.Contains(mc2))
                    {
                        mc1.contacts.Remove(cc);
                        mc2.contacts.Remove(cc);
                        modelGraph.contacts.Remove(cc);
                        // This break is required: modelGraph.contacts is being enumerated and was
                        // just modified, so continuing the foreach would throw
                        // InvalidOperationException. It also limits removal to the first match.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a Contact between the two selected components unless mc1 already lists a contact
        /// that includes mc2. It needs exactly two selected; otherwise only a message is shown.
        /// modelGraph.contacts is created on first use, and a null mc1.contacts counts as having no
        /// existing contact.
        /// </summary>
        public void AddAEdge()
        {
            if (selectedMeshComponents.Count != 2)
            {
                System.Windows.Forms.MessageBox.Show(" Please select two edges!");
            }
            else
            {
                MeshComponent mc1 = selectedMeshComponents[0] as MeshComponent;
                MeshComponent mc2 = selectedMeshComponents[1] as MeshComponent;
                bool flag = false;
                if (modelGraph.contacts == null)
                    modelGraph.contacts = new List<Contact>();
                if (mc1.contacts != null)
                {
                    foreach (Contact cc in mc1.contacts)
                    {
                        if (cc.conntectingComponents.Contains(mc2))
                        {
                            flag = true;
                            break;
                        }
                    }
                }
                if (!flag)
                {
                    // The contact sits at the midpoint of the two mesh box centres. Example: mc1
                    // spans (0,0,0) to (2,2,2), giving centre (1,1,1); with mc2 centred at
                    // (3,1,1), pos is (2,1,1).
                    Vector3d aa = (mc1.mesh.MinCoord() + mc1.mesh.MaxCoord()) / 2;
                    Vector3d bb = (mc2.mesh.MinCoord() + mc2.mesh.MaxCoord()) / 2;
                    Vector3d pos = (aa + bb) / 2;
                    Contact contact = new Contact(pos);
                    contact.AddComponent(mc1);
                    contact.AddComponent(mc2);
                    modelGraph.contacts.Add(contact);
                }
            }
        }

        /// <summary>
        /// Marks the components resting on the model's lowest level. The first pass finds the
        /// lowest bounding-box polygon centre y over all components. The second pass sets
        /// isgroundcontact on each component that has any polygon centre within 0.015625 of that
        /// level, then stores the level in g.ground_touch_ycoord. Flags are only set to true, never
        /// cleared. A null graph or a null component list returns with nothing changed.
        /// </summary>
        public void FindGroundTouching(ModelGraph g)
        {
            if (g == null || g.meshComponents == null)
                return;
            List<MeshComponent> components = g.meshComponents;
            // Starts at double.MaxValue so the first polygon always replaces it. If there are no
            // polygons at all, this is the value that gets stored.
            double groundyvalue = double.MaxValue;
            Polygon groundpol = null;

            foreach (MeshComponent com in components)
            {
                foreach (Polygon pol in com.boundingBox.polygons)
                {

                    double ycorner = pol.center.pos.y;
                    if (ycorner < groundyvalue)
                    {
                        groundyvalue = ycorner;
                        groundpol = pol;
                    }
                }
            }


            // Tolerance of 1/64 in y. Example: with the lowest centre at 0.0, a component with a
            // polygon centre at 0.01 is marked, and one at 0.02 is not.
            double thresh = 0.015625;

            // The component owning the lowest polygon always matches, with a difference of 0, so
            // whenever any polygon exists at least one component is flagged.
            foreach (MeshComponent com in components)
            {
                foreach (Polygon pol in com.boundingBox.polygons)
                {
                    double ycorner = pol.center.pos.y;
                    if (Math.Abs(ycorner - groundyvalue) < thresh)
                    {
                        com.isgroundcontact = true;
                        // One close polygon is enough; the rest of this component's polygons are
                        // skipped.
                        break;
                    }
                }
            }

            g.ground_touch_ycoord = groundyvalue;
        }

        /// <summary>
        /// Groups g.meshComponents by name into new parent components stored in g.metaComponents,
        /// which is replaced on each call. Each parent gets the group's flattened kids: a member
        /// with no kids adds itself, and a member with kids adds those kids instead. Each such
        /// kid's parent is pointed at the new component, and CreateMesh is called only after kids
        /// and parent links are set. Finally, a parent's isgroundcontact is set when any of its
        /// kids has it set.
        /// </summary>
        public void BuildMetaComponents(ModelGraph g)
        {
            g.metaComponents = new List<MeshComponent>();

            int nodecount = g.meshComponents.Count;
            bool[] visited = new bool[nodecount];
            for (int i = 0; i < nodecount; i++)
            {
                if (visited[i])
                    continue;
                List<MeshComponent> kids = new List<MeshComponent>();
                kids.Add(g.meshComponents[i]);
                // Every component named "Unknown" reaches the continue below on its own turn, so
                // none of them gets a parent or appears in metaComponents.
                visited[i] = true;

                string name = g.meshComponents[i].name;
                if (name == "Unknown")
                {
                    continue;
                }

                // Only later indices need scanning, since earlier same-named components are
                // already visited. Example: names leg, seat, leg produce one parent holding both
                // legs and one holding the seat.
                for (int j = i + 1; j < nodecount; j++)
                {
                    if (!visited[j] && g.meshComponents[j].name == name)
                    {
                        kids.Add(g.meshComponents[j]);
                        visited[j] = true;
                    }
                }

                // Created with a null Mesh and filled in by the steps that follow.
                MeshComponent parentComponent = new MeshComponent((Mesh)null);
                List<MeshComponent> parentKids = new List<MeshComponent>();
                foreach (MeshComponent com in kids)
                {
                    if (com.kids == null) parentKids.Add(com);
                    else parentKids.AddRange(com.kids);
                }
                parentComponent.kids = parentKids;
                foreach (MeshComponent com in parentKids)
                {
                    com.parent = parentComponent;
                }
                parentComponent.CreateMesh();
                g.metaComponents.Add(parentComponent);
            }
            // Runs after all parents exist and reads the flags already on the kids. For kids that
            // are themselves entries of g.meshComponents, FindGroundTouching has to run before
            // this call for their flag to carry over.
            foreach (MeshComponent mcom in g.metaComponents)
            {
                foreach (MeshComponent com in mcom.kids) // set default groundcontact value
                {
                    if (com.isgroundcontact)
                    {
                        mcom.isgroundcontact = true;
                        break;
                    }
                }
            }
        }
    }
}
