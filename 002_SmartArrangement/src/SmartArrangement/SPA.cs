/*
 * Groups several PA objects from one ComponentGraph, sorted by the y of their bounding box
 * centers. The constructor gathers all nodes and leaf nodes first, then sorts, then builds icode,
 * so icode follows ascending y while the node lists keep the input order. Three alternative
 * methods fill idescriptor: a D2 histogram of the merged leaf meshes, corner-to-corner distances
 * between the first two PAs, or their offset and scale ratios. AddCompatiblePATriplet collects
 * other SPA objects without duplicates.
 */
using MyGeometry;
using System.Collections.Generic;
using System.Linq;
using System;

namespace SmartArrangement
{
    public class SPA
    {
        public ComponentGraph hostgraph = null;
        public int index = -1;
        public int groupIndex = -1;

        public List<SPA> compatibleTriplets = null;
        public List<PA> parrs = null;
        public List<ComponentGraphNode> nodes = null;
        public List<ComponentGraphNode> leafnodes = null;
        public List<Functionality> functionalities = null;

        public string icode;
        public double[] idescriptor = null;
        public Vector2d embeddingPoint;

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
            // Created on first use, so compatibleTriplets stays null until a triplet is added.
            if (compatibleTriplets == null)
                compatibleTriplets = new List<SPA>();
            if(!compatibleTriplets.Contains(tri))
                compatibleTriplets.Add(tri);
        }

        public void ObtainD2Descriptor()
        {
            List<Mesh> ms = new List<Mesh>();
            foreach (PA pa in parrs)
            {
                foreach (ComponentGraphNode node in pa.leafnodes)
                    ms.Add(node.cuboidMeshComponent.mesh);
            }
            Mesh mesh = Mesh.CreateMesh(ms);
            SurfaceSampler ss = new SurfaceSampler(mesh);
            // 2000 uniform samples over the combined leaf meshes feed a 64-entry D2 descriptor.
            List<Vector3d> uniSampledPnts = ss.GetUniformSampling(2000);
            idescriptor = HelperFunction.ComputeD2Descriptor(uniSampledPnts, 64);
        }
        public void ComputeDescriptor()
        {
            List<double> list = new List<double>();
            // Needs at least two PAs; after sorting these are the two lowest by center y.
            PA pa1 = this.parrs[0];
            PA pa2 = this.parrs[1];
            foreach (Point3 p1 in pa1.boundingBox.points3)
            {
                foreach (Point3 p2 in pa2.boundingBox.points3)
                {
                    double d = (p2.pos - p1.pos).Length();
                    list.Add(d);
                }
            }
            idescriptor = list.ToArray();
            HelperFunction.NormalizeData(idescriptor);
        }
        public void ComputeDescriptor_trans_scale()
        {
            List<double> list = new List<double>();
            PA pa1 = this.parrs[0];
            PA pa2 = this.parrs[1];
            Vector3d v3 = pa2.boundingBox.center.pos - pa1.boundingBox.center.pos;
            Vector3d v4 = pa2.boundingBox.scale;
            Vector3d v5 = pa1.boundingBox.scale;
            
            // Offset of the second center from the first, then first scale over second per axis;
            // scales (2,1,1) over (1,1,1) give ratios 2, 1, 1, and a zero scale component yields
            // infinity or NaN.
            idescriptor = new double[6] { v3.x, v3.y, v3.z, v5.x / v4.x, v5.y / v4.y, v5.z / v4.z };
        }

        private void GetNodes()
        {
            this.nodes = new List<ComponentGraphNode>();
            this.leafnodes = new List<ComponentGraphNode>();
            foreach (var pa in this.parrs)
            {
                this.nodes.AddRange(pa.nodes);
                this.leafnodes.AddRange(pa.leafnodes);
            }
        }
        private void GetICode()
        {
            string picode = "";
            foreach(var pa in this.parrs)
            {
                // Every code is followed by a separator, so codes "a" and "b" give "a|b|".
                picode += pa.icode + "|";
            }
            this.icode = picode;
        }
        private void Sort()
        {
            this.parrs.Sort(new ParrComparer());
        }

        private class ParrComparer : IComparer<PA>
        {
            public int Compare(PA e1, PA e2)//柱子y坐标从小到大
            {
                // Equal center heights compare as 0, and List.Sort is not stable, so tied PAs may
                // end up in any order.
                return Math.Sign(e1.boundingBox.center.pos.y - e2.boundingBox.center.pos.y);
            }
        }
    }
}
