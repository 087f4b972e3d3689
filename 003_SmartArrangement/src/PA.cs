/*
 * Builds a part arrangement (PA) from a set of component graph nodes, and derives from them the
 * data the rest of the arrangement code reads. The constructor runs the steps in an order each
 * step depends on: it collects leaf nodes, fits a bounding box around their cuboid corners, reads
 * the functionalities, and picks a principal axis from the box shape. It then builds a text code
 * from the node indices. PArrPair holds two PAs with an embedding point and a gray byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;

namespace SmartArrangement
{
    public class PA//Part Arrangement
    {
        public string icode;
        public int ingraphIndex = -1;
        public Vector3d principalAxis;
        public Vector2d embeddingPoint;
        public ComponentGraph hostgraph = null;
        public List<ComponentGraphNode> nodes = null;
        public List<ComponentGraphNode> leafnodes = null;
        public List<SPA> kidSPAs = null;
        public int[] nodeIndices = null;
        public int index = -1;
        public List<Functionality> functionalities = null;
        public PolyProxy boundingBox = null;

        /// <summary>
        /// The order matters here: GetBoundingBox reads leafnodes, and GetPrincipalAxis reads both
        /// boundingBox and functionalities, so moving any of these calls earlier than what it reads
        /// breaks the constructor. _nodes is stored by reference.
        /// </summary>
        public PA(ComponentGraph g, List<ComponentGraphNode> _nodes)
        {
            hostgraph = g;
            nodes = _nodes;

            GetAllLeafNodes();
            GetBoundingBox();
            functionalities = ComponentGraph.GetFunctionalities(_nodes);
            GetPrincipalAxis();
           GetICode();
        }

        public void GetAllLeafNodes()
        {
            leafnodes = new List<ComponentGraphNode>();
            foreach (ComponentGraphNode node in nodes)
            {
                leafnodes.AddRange(node.GetLeafNodes());
            }
        }

        /// <summary>
        /// The box is fitted to the corner points of every leaf node's cuboid bounding box, not to
        /// the mesh vertices.
        /// </summary>
        public void GetBoundingBox() 
        {
            List<Vector3d> points = new List<Vector3d>();
            foreach (ComponentGraphNode node in leafnodes)
            {
                foreach (Point3 p3 in node.cuboidMeshComponent.boundingBox.points3)
                {
                    points.Add(p3.pos);
                }
            }
            boundingBox = HelperFunction.FindBoundingBox(points);
        }

        /// <summary>
        /// Supportive groups always get +Y. Any other group gets the box frame axis of its longest
        /// extent, or the axis of its shortest extent when the box is flat. The branches sort the
        /// three extents so that length is the longest and height the shortest, with axis1 to axis3
        /// kept in step.
        /// </summary>
        public void GetPrincipalAxis()
        {
            if (boundingBox == null) GetBoundingBox();

            if (functionalities.Contains(Functionality.supportive))
            {
                principalAxis = new Vector3d(0, 1, 0);
            }
            else
            {
                double length = boundingBox.scale.x;
                double width = boundingBox.scale.y;
                double height = boundingBox.scale.z;

                Vector3d axis1 = boundingBox.frame.x.Normalize();
                Vector3d axis2 = boundingBox.frame.y.Normalize();
                Vector3d axis3 = boundingBox.frame.z.Normalize();

                double temp;

                if (length >= width && length >= height)//length is the longest
                {
                    if (width >= height)
                    {
                        axis2 = boundingBox.frame.y.Normalize();
                        axis3 = boundingBox.frame.z.Normalize();
                    }
                    else
                    {
                        axis2 = boundingBox.frame.z.Normalize();
                        axis3 = boundingBox.frame.y.Normalize();
                        temp = width;
                        width = height;
                        height = temp;
                    }

                }
                else if (width >= length && width >= height)
                {
                    axis1 = boundingBox.frame.y.Normalize();
                    temp = length;
                    length = width;
                    width = temp;
                    if (width >= height)
                    {
                        axis2 = boundingBox.frame.x.Normalize();
                        axis3 = boundingBox.frame.z.Normalize();
                    }
                    else
                    {
                        axis2 = boundingBox.frame.z.Normalize();
                        axis3 = boundingBox.frame.x.Normalize();
                        temp = width;
                        width = height;
                        height = temp;
                    }
                }
                else
                { //height >= length && height >= width
                    axis1 = boundingBox.frame.z.Normalize();
                    temp = length;
                    length = height;
                    height = temp;
                    if (width >= height)
                    {
                        axis2 = boundingBox.frame.y.Normalize();
                        axis3 = boundingBox.frame.x.Normalize();
                    }
                    else
                    {
                        axis2 = boundingBox.frame.x.Normalize();
                        axis3 = boundingBox.frame.y.Normalize();

                        temp = width;
                        width = height;
                        height = temp;
                    }
                }

                principalAxis = axis1;

                bool isflat = false;
                // v is computed here but not read anywhere below.
                double v = (width + height) / length;
                double a = width / length;
                double thickness = height / (length + width);
                // A box counts as flat when it is thin next to its other two sides and not too
                // elongated. For example, extents 10, 8 and 1 give thickness 1/18, about 0.056,
                // and a = 0.8, so the axis of the shortest side (the plate's normal) is used.
                // Extents 10, 2 and 1 give a = 0.2 and keep the longest axis.
                if (thickness < 0.25 && a > 0.5)
                {
                    principalAxis = axis3;
                    isflat = true;
                }
        }
        }

        /// <summary>
        /// Each node index is followed by a dash inside parentheses. For example, indices 3 and 5
        /// give "(3-5-)" and an empty node list gives "()". The code follows node list order, so
        /// the same nodes in another order give a different code.
        /// </summary>
        public void GetICode()
        {
            string _icode = "(";
            foreach (ComponentGraphNode n in nodes)
            {
                _icode += n.index + "-";
            }

            _icode +=  ")";

            icode = _icode;        
        }

        /// <summary>
        /// Creates the list on first use and ignores an SPA that is already present.
        /// </summary>
        public void AddKidSPA(SPA tri)
        {
            if (kidSPAs == null)
            kidSPAs = new List<SPA>();
            if (!kidSPAs.Contains(tri))
                kidSPAs.Add(tri);
        }

    }

    public class PArrPair
    {
        public List<PA> parrs = null;
        public byte gray;
        public Vector2d embeddingPoint;

       /// <summary>
       /// The two arrangements are kept in argument order, p at index 0 and q at index 1.
       /// </summary>
       public PArrPair(PA p, PA q)
        {
            parrs = new List<PA>();
            parrs.Add(p);
            parrs.Add(q);
        }
    }
}
