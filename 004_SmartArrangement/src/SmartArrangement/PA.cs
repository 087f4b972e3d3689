/*
 * Groups component graph nodes into a unit that carries its leaf nodes, an enclosing box,
 * functionalities, a principal axis and an identity string, all computed in the constructor;
 * PArrPair just holds two such units. The constructor order matters: the box is built from
 * leafnodes, and the axis reads both the box and functionalities. So GetAllLeafNodes must run
 * before GetBoundingBox, and functionalities must be assigned before GetPrincipalAxis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;

namespace SmartArrangement
{
    public class PA
    {
        public int index = -1;

        public string icode;
        public int ingraphIndex = -1;
        public ComponentGraph hostgraph;

        public List<ComponentGraphNode> nodes;
        public List<ComponentGraphNode> leafnodes;

        public List<SPA> kidSPAs;//the triplets that have a common node

        public int[] nodeIndices;
        public Vector3d principalAxis;

        public List<Functionality> functionalities;
        public PolyProxy boundingBox;
        public Vector2d embeddingPoint;

        public PA(ComponentGraph g,List<ComponentGraphNode> _nodes)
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
            foreach (ComponentGraphNode n in nodes)
            {
                leafnodes.AddRange(n.GetLeafNodes());
            }
        }

        /// <summary>
        /// Gathers the points3 of every leaf component's own box and fits one box around them all;
        /// with no leaf nodes the point list is empty.
        /// </summary>
        public void GetBoundingBox()
        {
            List<Vector3d> points = new List<Vector3d>();
            foreach (ComponentGraphNode n in leafnodes)
            {
                foreach (Point3 p in n.cuboidMeshComponent.boundingBox.points3)
                {
                    points.Add(p.pos);
                }
            }

            boundingBox = HelperFunction.FindBoundingBox(points);
        }

        /// <summary>
        /// Picks world up for supportive units, the thinnest box direction for plate-like boxes,
        /// and the longest box direction otherwise.
        /// </summary>
        public void GetPrincipalAxis()
        {
            if (boundingBox == null)
            {
                GetBoundingBox();
            }
            if (functionalities.Contains(Functionality.supportive))
            {
                principalAxis = new Vector3d(0, 1, 0);
                return;
            }
            double x = boundingBox.scale.x;
            double y = boundingBox.scale.y;
            double z = boundingBox.scale.z;
            Vector3d x_ = boundingBox.frame.x.Normalize();
            Vector3d y_ = boundingBox.frame.y.Normalize();
            Vector3d z_ = boundingBox.frame.z.Normalize();
            double va;

            // Reorders the three scales so that x >= y >= z, with x_ following the largest scale
            // and z_ the smallest; e.g. scales (2, 5, 1) enter the middle branch and end as x = 5,
            // y = 2, z = 1 with x_ along frame.y and z_ along frame.z.
            if (x >= y && x >= z)
            {
                if (y >= z)
                {
                    y_ = boundingBox.frame.y.Normalize();
                    z_ = boundingBox.frame.z.Normalize();
                }
                else
                {
                    y_ = boundingBox.frame.z.Normalize();
                    z_ = boundingBox.frame.y.Normalize();
                    va = y; y = z; z = va;
                }
            }
            else if (y >= x && y >= z)
            {
                 x_ = boundingBox.frame.y.Normalize();
                 va = x; x = y; y = va;
                 if (y >= z)
                 {
                     y_ = boundingBox.frame.x.Normalize();
                     z_ = boundingBox.frame.z.Normalize();
                 }
                 else
                 {
                     z_ = boundingBox.frame.z.Normalize();
                     z_ = boundingBox.frame.x.Normalize();
                     va = y; y = z; z = va;
                 }
            }
            else
            {
                x_ = boundingBox.frame.z.Normalize();
                va = x; x = z; z = va;
                if (y >= z)
                {
                    y_ = boundingBox.frame.y.Normalize();
                    z_ = boundingBox.frame.x.Normalize();
                }
                else
                {
                    y_ = boundingBox.frame.x.Normalize();
                    z_ = boundingBox.frame.y.Normalize();
                    va = y; y = z; z = va;
                }
            }

            
            principalAxis = x_;
            bool isplate = false;
            var a = (y + z) / x;
            var b = (y / x);
            var c = z / (x + y);
            // A plate has a thin third side relative to the other two and a second side over half
            // the first: scales 10, 8, 1 give c ≈ 0.056 and b = 0.8, so the axis becomes the thin
            // direction; 10, 1, 1 give b = 0.1 and keep the long direction.
            if (c < 0.25 && b > 0.5)
            {
                isplate = true;
            }
            if (isplate)
            {
                principalAxis = z_;
            }
        }


        /// <summary>
        /// generate the identity code of the PA
        /// </summary>
        public void GetICode()
        {
            // Concatenates node indices in list order, so nodes 3 and 7 give "(3-7-)"; the same
            // nodes in another order give a different code.
            string icode = "(";
            foreach (ComponentGraphNode node in nodes)
            {
                icode = icode + node.index + "-";
            }
            icode = icode + ")";
            this.icode = icode;
        }


        /// <summary>
        /// Adds the triplet once, creating the list on first use; SPA does not override Equals, so
        /// duplicates are detected by reference.
        /// </summary>
        public void AddKidSPA(SPA tri)
        {
            if (kidSPAs == null)
            {
                kidSPAs = new List<SPA>();
            }
            if (!kidSPAs.Contains(tri))
            {
                kidSPAs.Add(tri);
            }
        }

    }

    /// <summary>
    /// Only the two PAs are set here, in the order given; gray and embeddingPoint are left for
    /// callers.
    /// </summary>
    public class PArrPair
    {
        public byte gray;
        public List<PA> parrs;
        public Vector2d embeddingPoint;
        public PArrPair(PA p, PA q)
        {
            parrs = new List<PA>();
            parrs.Add(p);parrs.Add(q);
        }
    }
}
