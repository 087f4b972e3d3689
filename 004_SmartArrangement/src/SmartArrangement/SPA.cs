/*
 * Combines several PAs into one unit that flattens their nodes, orders them by height and derives
 * an identity string. It then offers three alternative ways to fill idescriptor: a D2 descriptor
 * of the merged meshes, the pairwise distances between two boxes' points, or the offset and scale
 * ratios between two boxes. The last two read only parrs[0] and parrs[1], so they need at least
 * two PAs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IndexedPolygon;
using Accord.Math;
using Accord.Math.Decompositions;
using MyGeometry;

namespace SmartArrangement
{
    /// <summary>
    /// represent a triplet of components
    /// </summary>
    public class SPA
    {
        public int index = -1;
        //generate the group label for each sym triplet
        public int groupIndex = -1;

        public string icode;
        public ComponentGraph hostgraph;

        public List<PA> parrs;
        public List<ComponentGraphNode> nodes;
        public List<ComponentGraphNode> leafnodes;
        public List<Functionality> functionalities;
        public Vector2d embeddingPoint;
        public double[] idescriptor;

        public List<SPA> compatibleTriplets;

        public SPA(ComponentGraph g, List<PA> _pnodes)
        {
            hostgraph = g;
            // The caller's list is kept, not copied, so the in-place Sort below also reorders it.
            parrs = _pnodes;
           GetNodes();
           // Sorting before GetICode makes the code follow height order rather than input order.
           Sort();
            GetICode();
        }

        /// <summary>
        /// Created lazily and deduplicated by reference, since SPA does not override Equals.
        /// </summary>
        public void AddCompatiblePATriplet(SPA tri)
        {
            if (compatibleTriplets == null)
            {
                compatibleTriplets = new List<SPA>();
            }
            if (!compatibleTriplets.Contains(tri))
            {
                compatibleTriplets.Add(tri);
            }
        }

        public void ObtainD2Descriptor()
        {
            List<MyGeometry.Mesh> pmesh = new List<MyGeometry.Mesh>();
            foreach (PA p in parrs)
            {
                foreach (ComponentGraphNode n in p.leafnodes)
                {
                    pmesh.Add(n.cuboidMeshComponent.mesh);
                }
            }

            MyGeometry.Mesh m = MyGeometry.Mesh.CreateMesh(pmesh);
            SurfaceSampler ssample = new SurfaceSampler(m);
            // 2000 uniform surface samples of the merged mesh feed ComputeD2Descriptor along with
            // a parameter of 64.
            List<MyGeometry.Vector3d> sample = ssample.GetUniformSampling(2000);
            idescriptor = HelperFunction.ComputeD2Descriptor(sample, 64);
        }

        public void ComputeDescriptor()
        {
            List<double> triplets_dist = new List<double>();
            PA pa1 = parrs[0]; PA pa2 = parrs[1];
            foreach (Point3 p1 in pa1.boundingBox.points3)
            {
                foreach (Point3 p2 in pa2.boundingBox.points3)
                {
                    var d = (p2.pos - p1.pos).Length();
                    triplets_dist.Add(d);
                }
            }

            idescriptor = triplets_dist.ToArray();
            HelperFunction.NormalizeData(idescriptor);
        }

        public void ComputeDescriptor_trans_scale()
        {
            List<double> idescriptor = new List<double>();
            PA pa1 = parrs[0]; PA pa2 = parrs[1];
            Vector3d t = pa2.boundingBox.center.pos - pa1.boundingBox.center.pos;
            Vector3d s2 = pa2.boundingBox.scale;
            Vector3d s1 = pa1.boundingBox.scale;
            // Six values: the centre offset from the lower PA to the higher one, then per-axis
            // scale ratios, e.g. scales (2, 4, 1) and (1, 2, 1) give 2, 2, 1.
            this.idescriptor = new double[]{t.x,t.y,t.z,s1.x/s2.x,s1.y/s2.y,s1.z/s2.z};
        }


        private void GetNodes()
        {
            nodes = new List<ComponentGraphNode>();
            leafnodes = new List<ComponentGraphNode>();

            foreach (PA node in parrs)
            {
                nodes.AddRange(node.nodes);
                leafnodes.AddRange(node.leafnodes);
            }
        }

        /// <summary>
        /// generate the identity code of the SPA
        /// </summary>
        private void GetICode()
        {
            // PA codes "(1-2-)" and "(5-)" give "(1-2-)|(5-)|".
            string icode = "";
            foreach (PA node in parrs)
            {
                icode = icode +node.icode+ "|";
            }
            this.icode = icode;
        }


        private class ParrComparer : IComparer<PA>
        {
            public int Compare(PA e1, PA e2)
            {
                // Compares bounding box centre heights, lower first; equal heights compare as 0,
                // and List.Sort does not keep their input order.
                return Math.Sign(e1.boundingBox.center.pos.y - e2.boundingBox.center.pos.y);
            }
        }

        private void Sort()
        {
            parrs.Sort(new ParrComparer());//sort from low to high
        }
    }
}
