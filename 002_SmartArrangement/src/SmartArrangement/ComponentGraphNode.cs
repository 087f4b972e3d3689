/*
 * Holds one part of a component graph: either a leaf carrying one mesh's data or a merged node
 * whose kids are other nodes. The two merge constructors combine their children: areas add up, the
 * position is the area-weighted mean of the child positions, ground contact is true if any child
 * has it, and a new box is fitted around every corner of the children's boxes. Each child must
 * therefore already have meshSurfaceArea, pos and boundingBox set, which CuboidMeshComponent's
 * constructors provide for leaves. Leaves are found by walking kids breadth first, and the
 * neighbour list is built lazily from edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;
using HeuristicLab.Data;
using Emgu.CV.Structure;

namespace SmartArrangement
{
    /// <summary>
    /// Component Graph Node. 
    /// </summary>
    public class ComponentGraphNode
    {
        #region properties
        public ComponentGraph hostgraph = null;
        public ComponentGraphNode symmetry = null;
        public ComponentGraphNode parent = null;
        public Mesh mesh = null;
        public ComponentGraphNode replace = null;
        public List<Slot> contactSlots = new List<Slot>();
        public Vector3d pos, scale;
        public List<ComponentGraphEdge> edges = new List<ComponentGraphEdge>();
        public List<ComponentGraphNode> compatibleNodes = new List<ComponentGraphNode>();

        /// <summary>
        /// A null kids list marks a leaf for GetLeafNodes. A node given an empty list is neither a
        /// leaf nor has leaves, so it adds nothing to the result.
        /// </summary>
        public List<ComponentGraphNode> kids = null;
        public ComponentGraphNode referencenode = null;        
        /// <summary>
        /// Stays null until GetAdjNodes or AddAdjNode builds it from edges.
        /// </summary>
        public List<ComponentGraphNode> adjnodes = null;

        /// <summary>
        /// Null by default, so it must be assigned before AddFunctionality is called.
        /// </summary>
        public List<Functionality> functionalities = null;
        public List<Functionality> symmfuncs = new List<Functionality>(); // symmetry functionalities
        
        public CuboidMeshComponent cuboidMeshComponent = null;
        public MeshComponent meshComponent = null;
        public double[] descriptor = null;
        public List<Vector3d> samplepoints = null;
        public bool isgroundcontact = false;                                
        public int index = -1;
        public int level = -1;        
        public int ingraphIndex = -1;
        public int clusterId = 10;
        public string meshfile = "";
        public bool tag = false;
        public string name = "";
        public bool issplitted = false;
        public bool issymmetrymerge = false;

        public int colorIndex = -1;
        public System.Drawing.Color color = System.Drawing.Color.Red;

        public PolyProxy boundingBox = null;
        /// <summary>
        /// Set by the CuboidMeshComponent constructors and used as the weight when nodes are
        /// merged.
        /// </summary>
        public double meshSurfaceArea;

        public int meshIndex = -1;
        public int segmentIndex = -1;

        public int oldColorIndex = -1;
        public Vector2d embeddingPoint;
        #endregion

        //constructor
        public ComponentGraphNode(int index)
        {
            this.index = index;
        }
        
        #region second type node
        /// <summary>
        /// the most frequent constructor
        /// which will be used to construct second-tier node
        /// </summary>
        /// <param name="node1"></param>
        /// <param name="node2"></param>
        public ComponentGraphNode(ComponentGraphNode node1, ComponentGraphNode node2)
        {
            //initialize children
            this.kids = new List<ComponentGraphNode>();
            this.kids.Add(node1); this.kids.Add(node2);                        
            // The merged node takes node1's name. The position below is weighted by area: node1
            // with area 2 at (0,0,0) and node2 with area 6 at (4,0,0) give area 8 and pos (0*2 +
            // 4*6)/8 = (3,0,0).
            this.name = node1.name;

            // mesh surface area
            this.meshSurfaceArea = node1.meshSurfaceArea+node2.meshSurfaceArea;

            // pos. NOTE THIS: WEIGHTED BY MESH SURFACE AREA.
            this.pos = ( node1.pos*(node1.meshSurfaceArea) + node2.pos*(node2.meshSurfaceArea) )/(this.meshSurfaceArea);

            // ground node
            this.isgroundcontact = node1.isgroundcontact || node2.isgroundcontact;

            //symmetry info NOTE: not complete info
            this.issymmetrymerge = node1.symmetry == node2;

            // bouding box
            List<Vector3d> bpoints = new List<Vector3d>();
            // The corners of both children's boxes are pooled so that the new box encloses both,
            // which needs both boundingBox fields to be non-null.
            foreach (Point3 p in node1.boundingBox.points3)
            {
                Point3 p3 = p;
                bpoints.Add(p3.pos);
            }
            foreach (Point3 p2 in node2.boundingBox.points3)
            {
                Point3 p3 = p2;
                bpoints.Add(p3.pos);
            }
            this.boundingBox = HelperFunction.FindBoundingBox(bpoints);

            // The host graph comes from node1 only; node2's is not read.
            this.hostgraph = node1.hostgraph;
        }
        #endregion

        /// <summary>
        /// The list must hold at least one node, since node1 = nodes[0] supplies the name, colour
        /// and host graph. The same List object becomes kids, so later changes to the caller's list
        /// change this node's children.
        /// </summary>
        public ComponentGraphNode(List<ComponentGraphNode> nodes)
        {
            ComponentGraphNode node1 = nodes[0];
            this.kids = nodes;
            this.color = node1.color;
            this.colorIndex = node1.colorIndex;

            this.name = node1.name;
            this.meshSurfaceArea = 0;
            this.pos = new Vector3d();
            // Accumulates the total area and the sum of area times position; the division at the
            // end turns this into the area-weighted mean, as in the two-node constructor.
            for (int i = 0; i < nodes.Count; i++)
            {
                this.meshSurfaceArea += nodes[i].meshSurfaceArea;
                this.pos += nodes[i].meshSurfaceArea * nodes[i].pos;
            }
            // Ground contact is set if any child touches the ground; the loop stops at the first
            // one found.
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].isgroundcontact)
                {
                    this.isgroundcontact = true;
                    break;
                }
            }
            this.pos = this.pos / this.meshSurfaceArea;

            List<Vector3d> bpoints = new List<Vector3d>();
            foreach (ComponentGraphNode node in nodes)
            {
                foreach (Point3 p in node.boundingBox.points3)
                    bpoints.Add(p.pos);
            }
            this.boundingBox = HelperFunction.FindBoundingBox(bpoints);

            this.hostgraph = node1.hostgraph;
        }
                
        #region some internal methods
        /// <summary>
        /// Takes the other endpoint of a Symmetry edge. If several exist the last one wins, and if
        /// none exist symmetry keeps its earlier value.
        /// </summary>
        public void getSymmetry()
        {
            foreach (ComponentGraphEdge edge in this.edges)
            {
                if (edge.type == ComponentEdgeType.Symmetry)
                {
                    this.symmetry = (edge.start == this ? edge.end : edge.start);
                }
            }
        }

        /// <summary>
        /// Duplicates are skipped through Contains, so adding the same functionality twice keeps
        /// one entry.
        /// </summary>
        public void AddFunctionality(Functionality f)
        {
            if (!functionalities.Contains(f))
            {
                functionalities.Add(f);
            }
        }

        /// <summary>
        /// find leaf nodes starting from this node. BFS
        /// </summary>
        /// <returns>leaf nodes</returns>
        public List<ComponentGraphNode> GetLeafNodes()
        {
            // Breadth-first walk over kids. A node whose kids is null is itself returned, so
            // calling this on a leaf gives a list holding only that leaf. For root R with kids A
            // (leaf) and B (kids C, D), the result is A, C, D.
            Queue<ComponentGraphNode> queue = new Queue<ComponentGraphNode>();
            List<ComponentGraphNode> leaves = new List<ComponentGraphNode>();
            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                ComponentGraphNode cn = queue.Dequeue();
                if (cn.kids != null)
                {
                    foreach (ComponentGraphNode child in cn.kids)
                    {
                        queue.Enqueue(child);
                    }
                }
                else
                {
                    leaves.Add(cn);
                }
            }
            return leaves;
        }

        public void AssignCuboidComponentsColor()
        {
            // Every leaf must already have a cuboidMeshComponent, because each one gets this
            // node's colour.
            List<ComponentGraphNode> leaves = this.GetLeafNodes();
            foreach (ComponentGraphNode leaf in leaves)
                leaf.cuboidMeshComponent.color = color;
        }

        public void GetAdjNodes()
        {            
            // Rebuilds the list from scratch. The neighbour is whichever endpoint is not this
            // node, whatever the edge's direction, and several edges to the same node add it once.
            this.adjnodes = new List<ComponentGraphNode>();
            foreach (ComponentGraphEdge edge in edges)
            {
                ComponentGraphNode anode = (edge.start == this ? edge.end : edge.start);
                if(!this.adjnodes.Contains(anode)) this.adjnodes.Add(anode);
            }
        }

        public void AddAdjNode(ComponentGraphNode node)
        {
            // When the list is still null it is first built from edges, so an added node joins the
            // edge-derived neighbours instead of replacing them.
            if(this.adjnodes == null) GetAdjNodes();
            if (!this.adjnodes.Contains(node))
                this.adjnodes.Add(node);
        }
        #endregion        
    }
}
