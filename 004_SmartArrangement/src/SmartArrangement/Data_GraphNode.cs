/*
 * Defines the edge types of the component graph and its node type, which is either a leaf
 * component or a compound whose children sit in kids. The compound constructors derive an
 * area-weighted position, ground contact and a bounding box enclosing all the children's boxes.
 * Incident edges are kept in edges, filled by the owning graph; symmetry and adjnodes are derived
 * from that list on request, and GetLeafNodes walks kids breadth-first.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Drawing;
using System.Windows.Forms;
using MyGeometry;

namespace SmartArrangement
{
    /// <summary>
    /// ComponentGraph skips Symmetry edges in its connectivity and functionality scans, and its
    /// BuildAdjacency drops Upon edges.
    /// </summary>
    public enum ComponentEdgeType
    {
        Symmetry,
        Contact,
        Underneath,
        Upon
    }

    /// <summary>
    /// Each node denotes a 3D component in a component graph. 
    /// </summary>
    public class ComponentGraphNode
    {

        // stroe enclosing graph
        public ComponentGraph hostgraph;

        public bool isgroundcontact;
        /// <summary>
        /// Scratch visited flag shared by graph traversals; each user sets and clears it itself.
        /// </summary>
        public bool tag;
        public bool issplitted;
        public bool issymmetrymerge;


        public string meshfile = "", name = "";
        // index in the serialized data
        public int index=-1, level=-1;
        public List<Slot> contactSlots = new List<Slot>();
        public List<ComponentGraphEdge> edges = new List<ComponentGraphEdge>();
        public List<ComponentGraphNode> compatibleNodes = new List<ComponentGraphNode>();

        public ComponentGraphNode symmetry;
        public ComponentGraphNode parent;
        public ComponentGraphNode replace;
        public ComponentGraphNode referencenode;
        /// <summary>
        /// Position in the host graph's nodes list; the dictionary keys are built from it.
        /// </summary>
        public int ingraphIndex = -1;
        public int clusterId = 10;
        /// <summary>
        /// colorIndex selects the bucket in GetColoredSPAs.
        /// </summary>
        public int colorIndex = -1, meshIndex = -1, segmentIndex = -1;
        public int oldColorIndex = -1;
        public Color color = Color.Red;
        public CuboidMeshComponent cuboidMeshComponent;
        public MeshComponent meshComponent;
        public List<ComponentGraphNode> kids;
        public List<ComponentGraphNode> adjnodes;

        public Vector3d pos;
        public Vector3d scale;
        public List<Functionality> functionalities;
        public List<Functionality> symmfuncs = new List<Functionality>();
        public Vector2d embeddingPoint;
        public double[] descriptor;
        public double meshSurfaceArea;
        public List<Vector3d> samplepoints;
        public PolyProxy boundingBox;

        public ComponentGraphNode(int index)
        {
            this.index = index;
        }

        /// <summary>
        /// Two component graph nodes
        /// </summary>
        public ComponentGraphNode(ComponentGraphNode node1, ComponentGraphNode node2)
        {
            kids = new List<ComponentGraphNode>();
            kids.Add(node1);
            kids.Add(node2);
            name = node1.name;
            meshSurfaceArea = node1.meshSurfaceArea + node2.meshSurfaceArea;
            // Area-weighted centre, e.g. areas 2 and 6 at x = 0 and x = 4 give x = 3; a zero total
            // area divides by zero.
            pos = (node1.pos * node1.meshSurfaceArea + node2.pos * node2.meshSurfaceArea) / meshSurfaceArea;
            isgroundcontact = node1.isgroundcontact || node2.isgroundcontact;
            // True when node2 is node1's mirror.
            issymmetrymerge = node1.symmetry == node2;
            List<Vector3d> allPoints = new List<Vector3d>();
            foreach (Point3 p in node1.boundingBox.points3)
            {
                allPoints.Add(p.pos);
            }
            foreach (Point3 p in node2.boundingBox.points3)
            {
                allPoints.Add(p.pos);
            }
            boundingBox = HelperFunction.FindBoundingBox(allPoints);

            hostgraph = node1.hostgraph;
        }

        /// <summary>
        /// Compound node made of a list of component graph nodes
        /// </summary>
        public ComponentGraphNode(List<ComponentGraphNode> nodes)
        {
            // nodes must be non-empty; color, name and host graph come from the first node, and
            // kids keeps the passed list itself.
            ComponentGraphNode node1 = nodes[0];
            kids = nodes;
            color = node1.color;
            colorIndex = node1.colorIndex;
            name = node1.name;
            meshSurfaceArea = 0.0;
            pos = new Vector3d();
            for (int i = 0; i < nodes.Count; i++)
            {
                meshSurfaceArea += nodes[i].meshSurfaceArea;
                pos = pos + nodes[i].meshSurfaceArea * nodes[i].pos;
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].isgroundcontact)
                {
                    isgroundcontact = true;
                    break;
                }
            }
            pos /= meshSurfaceArea;
            List<Vector3d> allPoints = new List<Vector3d>();
            foreach (ComponentGraphNode node in nodes)
            {
                foreach (Point3 p in node.boundingBox.points3)
                {
                    allPoints.Add(p.pos);
                }
            }
            boundingBox = HelperFunction.FindBoundingBox(allPoints);

            hostgraph = node1.hostgraph;
        }

        public void getSymmetry()
        {
            foreach (ComponentGraphEdge ee in edges)
            {
                if (ee.type == ComponentEdgeType.Symmetry)
                {
                    // With several Symmetry edges, the last one wins.
                    symmetry = (ee.start == this) ? ee.end : ee.start;
                }
            }
        }

        public void AddFunctionality(Functionality f)
        {
            // No constructor creates functionalities, so it must be set before this is called.
            if (!functionalities.Contains(f))
            {
                functionalities.Add(f);
            }
        }

        /// <summary>
        /// Breadth-first over kids, returning the nodes without kids; a node with no kids returns
        /// itself.
        /// </summary>
        public List<ComponentGraphNode> GetLeafNodes()
        {
            Queue<ComponentGraphNode> queue = new Queue<ComponentGraphNode>();
            List<ComponentGraphNode> res = new List<ComponentGraphNode>();
            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                ComponentGraphNode curn = queue.Dequeue();
                if (curn.kids != null)
                {
                    foreach (ComponentGraphNode node in curn.kids)
                    {
                        queue.Enqueue(node);
                    }
                }
                else
                {
                    res.Add(curn);
                }
            }
            return res;
        }

        /// <summary>
        /// Assign color to this node. Color may be altered by mistake if this is a compound node.
        /// </summary>
        public void AssignCuboidComponentsColor()
        {
            // For a compound node every leaf's cuboid component takes this node's color.
            List<ComponentGraphNode> leaves = GetLeafNodes();
            foreach (ComponentGraphNode node in leaves)
            {
                node.cuboidMeshComponent.color = color;
            }
        }

        /// <summary>
        /// Rebuilds the list with each neighbour once, over every edge type.
        /// </summary>
        public void GetAdjNodes()
        {
            adjnodes = new List<ComponentGraphNode>();
            foreach (ComponentGraphEdge edge in edges)
            {
                ComponentGraphNode node = (edge.start == this) ? edge.end : edge.start;
                if (!adjnodes.Contains(node))
                    adjnodes.Add(node);
            }
        }

        public void AddAdjNode(ComponentGraphNode node)
        {
            // Builds the list from edges first if it was never computed.
            if (adjnodes == null)
                GetAdjNodes();
            if (!adjnodes.Contains(node))
                adjnodes.Add(node);
        }
    }
}
