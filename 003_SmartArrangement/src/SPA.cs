/*
 * Groups several part arrangements (PAs) into one structure and computes descriptors for it. The
 * constructor gathers the PAs' nodes, sorts the PAs by the y of their bounding-box centres, and
 * builds icode from the sorted order. The descriptor methods each replace idescriptor: one uses a
 * D2 sample over the merged leaf meshes, one uses corner-to-corner distances between the first two
 * PAs' boxes, and one uses their centre offset and size ratios.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;
using HW_3_1_Alg;

namespace SmartArrangement
{
    public class SPA //Structure para group
    {
        public int index = -1;
        public int groupIndex = -1;
        public ComponentGraph hostgraph = null;
        public List<SPA> compatibleTriplets = null;
        public List<PA> parrs = null;
        public List<ComponentGraphNode> nodes = null;
       public List<ComponentGraphNode> leafnodes = null;
       public List<Functionality> functionalities = null;

        public string icode;
        public Vector2d embeddingPoint;
        public double[] idescriptor = null;

       /// <summary>
       /// The PA list is stored by reference and sorted in place, so the caller's list is reordered
       /// too. GetNodes runs before the sort, so nodes and leafnodes keep the caller's original PA
       /// order, while icode follows the sorted order.
       /// </summary>
       public SPA(ComponentGraph g, List<PA> _pnodes)
        {
            hostgraph = g;
            parrs = _pnodes;
            GetNodes();
            Sort();

            GetICode();
        }

        public void AddCompatiblePATriplet(SPA tri)
        {
            if (compatibleTriplets == null) compatibleTriplets = new List<SPA>();
            if (!compatibleTriplets.Contains(tri))
                compatibleTriplets.Add(tri);
        }

       /// <summary>
       /// All leaf meshes of all PAs are merged into one mesh. That mesh is sampled at 2000 points,
       /// and the sample is passed to ComputeD2Descriptor with 64 as its second argument.
       /// </summary>
       public void ObtainD2Descriptor()
        {
            List<Mesh> meshes = new List<Mesh>();
            foreach (PA pnode in parrs)
            {
                foreach (ComponentGraphNode n in pnode.leafnodes)
                    meshes.Add(n.cuboidMeshComponent.mesh);
            }

            Mesh m = Mesh.CreateMesh(meshes);
            SurfaceSampler sampler = new SurfaceSampler(m);
            List<Vector3d> pts = sampler.GetUniformSampling(2000);
            idescriptor = HelperFunction.ComputeD2Descriptor(pts, 64);
        }

        /// <summary>
        /// Uses only parrs[0] and parrs[1], so it needs at least two PAs; any further PAs are
        /// ignored. Each corner of the first box is paired with each corner of the second. The
        /// array is then passed to NormalizeData and not reassigned, so any normalisation must act
        /// on it directly.
        /// </summary>
        public void ComputeDescriptor()
        {
            List<double> tempIDescriptor = new List<double>();
            PA pa1 = parrs[0];
            PA pa2 = parrs[1];
            double length;
            foreach (Point3 p1 in pa1.boundingBox.points3)
            {
                foreach (Point3 p2 in pa2.boundingBox.points3)
                {
                    length = (p2.pos - p1.pos).Length();
                    tempIDescriptor.Add(length);
                }
            }

            idescriptor = tempIDescriptor.ToArray();
            HelperFunction.NormalizeData(idescriptor);
        }

        /// <summary>
        /// Gives six values: the offset from the first PA's box centre to the second's, then the
        /// per-axis ratio of their box extents. For example, extents (2,4,6) over (1,2,3) give
        /// ratios 2, 2, 2. A zero extent in the second box makes a ratio infinite or NaN.
        /// </summary>
        public void ComputeDescriptor_trans_scale()
        {
            List<double> tempIDescriptor = new List<double>();
            PA pa1 = parrs[0];
            PA pa2 = parrs[1];
            Vector3d tempTrans = pa2.boundingBox.center.pos - pa1.boundingBox.center.pos;
            Vector3d pa2Scale = pa2.boundingBox.scale;
            Vector3d pa1Scale = pa1.boundingBox.scale;

            idescriptor = new double[6] { tempTrans.x, tempTrans.y, tempTrans.z, 
                pa1Scale.x/pa2Scale.x, pa1Scale.y/pa2Scale.y, pa1Scale.z/pa2Scale.z};
        }

        private void GetNodes()
       {
           nodes = new List<ComponentGraphNode>();
           leafnodes = new List<ComponentGraphNode>();
           foreach(PA pa in parrs)
           {
               nodes.AddRange(pa.nodes);
               leafnodes.AddRange(pa.leafnodes);
           }
       }

        /// <summary>
        /// Each PA code is followed by a bar. For example, PA codes "(3-5-)" and "(7-)" give
        /// "(3-5-)|(7-)|".
        /// </summary>
        private void GetICode()
        {
            string _icode = "";
            foreach (PA parr in parrs)
            {
                _icode += parr.icode+"|";
            }

            icode =  _icode;
        }

        private void Sort()
        {
            parrs.Sort(new ParrComparer());
        }

        class ParrComparer : IComparer<PA>
        {
            /// <summary>
            /// Sorts by ascending centre y. A NaN difference makes Math.Sign throw.
            /// </summary>
            public int Compare(PA e1, PA e2)
            {
                return Math.Sign(e1.boundingBox.center.pos.y - e2.boundingBox.center.pos.y);
            }
        }

    }
}
