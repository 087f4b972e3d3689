/*
 * Wraps a leaf graph node's mesh together with a box fitted to it, either axis-aligned or along
 * the mesh's principal axes. Each constructor links node and component both ways, writes the mesh
 * face area into node.meshSurfaceArea, and moves the mesh by node.pos unless told not to. It then
 * fits the axis-aligned box, hands the same PolyProxy object to node.boundingBox, and for
 * ground-contact nodes records a y value from that box as groundvalue. Transform moves the mesh,
 * the box and the node's contact slots together, and ResetSlots restores the slots' saved points.
 */
using System;
using System.Linq;
using MyGeometry;
using Accord.Statistics.Analysis;

namespace SmartArrangement
{
    public class CuboidMeshComponent
    {
        #region variables
        public ComponentType type = ComponentType.Meta;
        public int index = -1;
        public string name = "Unkown";
        public Mesh mesh = null;
        public ComponentGraphNode node = null;
        public PolyProxy boundingBox = null;
        public System.Drawing.Color color = System.Drawing.Color.Tan;
        /// <summary>
        /// Set only by FindPCABoundingBox.
        /// </summary>
        public Vector3d pcaLargestAxis;
        /// <summary>
        /// Stays 0 unless the node touches the ground when the component is built.
        /// </summary>
        public double groundvalue = 0.0;
        public double meshFaceArea = 0.0;
        #endregion
                
        /// <summary>
        /// compute bounding box.
        /// </summary>
        /// <param name="m"></param>
        public CuboidMeshComponent(ComponentGraphNode node,Mesh m)
        {
            // The translation by node.pos is applied before FindBoundingBox, so the box fits the
            // moved mesh rather than its input position.
            this.node = node;
            this.mesh = m;
            this.node.cuboidMeshComponent = this;

            this.meshFaceArea = m.ComputeFaceArea();
            node.meshSurfaceArea = this.meshFaceArea;

            //transform from old
            Matrix4d t = Matrix4d.TranslationMatrix(node.pos);
            mesh.Transform(t);

            FindBoundingBox();
            node.boundingBox = this.boundingBox;

            // The ground value is the y of the centre of box polygon 5, read from the box computed
            // just above.
            if (node.isgroundcontact)
            {
                this.groundvalue = this.boundingBox.polygons[5].center.pos.y;
            }        
        }

        /// <summary>
        /// compute bounding box.
        /// </summary>
        /// <param name="m"></param>
        public CuboidMeshComponent(ComponentGraphNode node, Mesh m, bool transform)
        {
            // Same steps as the first constructor, except that the translation by node.pos runs
            // only when transform is true; pass false for a mesh that is already in place.
            this.node = node;
            this.mesh = m;
            this.node.cuboidMeshComponent = this;

            this.meshFaceArea = m.ComputeFaceArea();
            node.meshSurfaceArea = this.meshFaceArea;

            if (transform)
            {
                //transform from old
                Matrix4d t = Matrix4d.TranslationMatrix(node.pos);
                mesh.Transform(t);
            }

            FindBoundingBox();
            node.boundingBox = this.boundingBox;

            if (node.isgroundcontact)
            {
                this.groundvalue = this.boundingBox.polygons[5].center.pos.y;
            }
        }

        /// <param name="node"></param>
        /// <param name="meshfile"></param>
        public CuboidMeshComponent(ComponentGraphNode node, String meshfile)
        {
            // Loads the mesh from the given file before linking it to the node. The rest follows
            // the first constructor, including the translation by node.pos.
            System.IO.StreamReader steam = new System.IO.StreamReader(meshfile);
            Mesh tm = new Mesh(steam, false);
            steam.Close();
            this.mesh = tm;
            this.node = node;
            this.node.cuboidMeshComponent = this;

            this.meshFaceArea = tm.ComputeFaceArea();
            node.meshSurfaceArea = this.meshFaceArea;

            //transform from old
            Matrix4d t = Matrix4d.TranslationMatrix(node.pos);
            mesh.Transform(t);

            FindBoundingBox();
            node.boundingBox = this.boundingBox;

            if (node.isgroundcontact)
            {
                this.groundvalue = this.boundingBox.polygons[5].center.pos.y;
            }            
        }

        #region find methods        
        /// <summary>
        /// find bounding box about the mesh. 
        /// </summary>
        public void FindBoundingBox()
        {
            // Without a mesh the previous box is kept. Otherwise VertexPos is read as flat x,y,z
            // triples, with j stepping by 3 per vertex, to find the per-axis minimum and maximum.
            if (mesh == null) return;

            int number = mesh.VertexCount;
            Vector3d maxPos = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            Vector3d minPos = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);

            int i = 0, j = 0;
            for (; i < number; i++, j += 3)
            {
                Vector3d tvec = new Vector3d(mesh.VertexPos[j], mesh.VertexPos[j + 1], mesh.VertexPos[j + 2]);

                maxPos = Vector3d.Max(maxPos, tvec);
                minPos = Vector3d.Min(minPos, tvec);

            }

            // The box is split into two faces of four corners each: boxTop at minimum z and
            // boxBottom at maximum z. For vertices (0,0,0) and (2,1,3), boxTop is
            // (0,0,0),(0,1,0),(2,1,0),(2,0,0) and boxBottom is (0,0,3),(0,1,3),(2,1,3),(2,0,3).
            Vector3d c0 = new Vector3d(minPos.x, maxPos.y, minPos.z);
            Vector3d c1 = new Vector3d(maxPos.x, minPos.y, minPos.z);
            Vector3d c2 = new Vector3d(maxPos.x, maxPos.y, minPos.z);
            Vector3d d0 = new Vector3d(minPos.x, maxPos.y, maxPos.z);
            Vector3d d1 = new Vector3d(minPos.x, minPos.y, maxPos.z);
            Vector3d d2 = new Vector3d(maxPos.x, minPos.y, maxPos.z);

            Point3[] pps1 = { new Point3(minPos), new Point3(c0), new Point3(c2), new Point3(c1) };
            Point3[] pps2 = { new Point3(d1), new Point3(d0), new Point3(maxPos), new Point3(d2) };
            Polygon boxBottom = new Polygon(pps2);
            Polygon boxTop = new Polygon(pps1);

            boundingBox = new PolyProxy(boxTop, boxBottom);
            boundingBox.Compute3DInfo();
        }


        /// <summary>
        /// find PCA bounding box about the mesh.  
        /// based on Implementing the PCA Transform (Mahalanobis transform / ZCA whitening)
        /// https://onlinecourses.science.psu.edu/stat505/node/53        
        /// </summary>
        public void FindPCABoundingBox()
        {
            // Without a mesh this returns and leaves the box and pcaLargestAxis unchanged.
            if (mesh == null) return;

            //let x1,xn denote the p-dimensional data vectors
            //store these into the columns of matrix X
            int meshvetexnumber = mesh.VertexCount;

            // Copies the vertices into an n-by-3 matrix for the PCA and sums them to get the mean,
            // which becomes the starting centre of the box.
            double[,] meshvertexarray = new double[meshvetexnumber, 3];

            //compute mean pos
            int vidx = 0;
            double xmean = 0.0, ymean = 0.0, zmean = 0.0;
            int otheridx = 0;
            for (; otheridx < meshvetexnumber; otheridx++,
                vidx += 3)
            {
                meshvertexarray[otheridx, 0] = (double)mesh.VertexPos[vidx];
                meshvertexarray[otheridx, 1] = (double)mesh.VertexPos[(vidx + 1)];
                meshvertexarray[otheridx, 2] = (double)mesh.VertexPos[(vidx + 2)];
                xmean += (double)meshvertexarray[otheridx, 0];
                ymean += (double)meshvertexarray[otheridx, 1];
                zmean += (double)meshvertexarray[otheridx, 2];
            }
            xmean /= (double)meshvetexnumber;
            ymean /= (double)meshvetexnumber;
            zmean /= (double)meshvetexnumber;

            Vector3d center = new Vector3d(xmean, ymean, zmean);

            //pca
            PrincipalComponentAnalysis pca = new
                PrincipalComponentAnalysis(meshvertexarray, AnalysisMethod.Center);
            pca.Compute();

            // A box needs three axes, so when the PCA yields fewer the method logs a message and
            // throws.
            if (pca.Components.Count < 3)
            {
                Program.OutputText(" < 3 principle axies found!", true);
                throw new Exception();
            }

            Vector3d V0 = new Vector3d(pca.Components[0].Eigenvector, 0).Normalize();
            Vector3d V1 = new Vector3d(pca.Components[1].Eigenvector, 0).Normalize();
            Vector3d V2 = new Vector3d(pca.Components[2].Eigenvector, 0).Normalize();



            // where appxDistsAll is the transformed training data matrix
            double[,] appxDistsAll = pca.Transform(meshvertexarray, 3);

            // compute the axes from data range on principle axes
            double xAxisPos = double.MinValue;
            // Projects every vertex onto the three components and keeps the smallest and largest
            // value along each one. These ranges give the box extents along V0, V1 and V2.
            double xAxisNeg = double.MaxValue;
            double yAxisPos = double.MinValue;
            double yAxisNeg = double.MaxValue;
            double zAxisPos = double.MinValue;
            double zAxisNeg = double.MaxValue;

            vidx = 0; otheridx = 0;
            for (; otheridx < meshvetexnumber; otheridx++,
                vidx += 3)
            {
                //x
                if (xAxisPos < appxDistsAll[otheridx, 0])
                    xAxisPos = appxDistsAll[otheridx, 0];

                if (xAxisNeg > appxDistsAll[otheridx, 0])
                    xAxisNeg = appxDistsAll[otheridx, 0];

                //y
                if (yAxisPos < appxDistsAll[otheridx, 1])
                    yAxisPos = appxDistsAll[otheridx, 1];

                if (yAxisNeg > appxDistsAll[otheridx, 1])
                    yAxisNeg = appxDistsAll[otheridx, 1];

                //z
                if (zAxisPos < appxDistsAll[otheridx, 2])
                    zAxisPos = appxDistsAll[otheridx, 2];

                if (zAxisNeg > appxDistsAll[otheridx, 2])
                    zAxisNeg = appxDistsAll[otheridx, 2];

            }

            // check the mapping
            double xMidOffset = (xAxisPos + xAxisNeg) / 2.0;
            // Mid offset is the centre of the range and offset is half its width. Because the
            // projections are taken relative to the mean, values from -1 to 3 along V0 give a mid
            // offset of 1 and a half extent of 2: the centre moves 1 along V0 and the box spans 2
            // on either side of it.
            double xOffset = (xAxisPos - xAxisNeg) / 2.0;

            double yMidOffset = (yAxisPos + yAxisNeg) / 2.0;
            double yOffset = (yAxisPos - yAxisNeg) / 2.0;

            double zMidOffset = (zAxisPos + zAxisNeg) / 2.0;
            double zOffset = (zAxisPos - zAxisNeg) / 2.0;

            center += xMidOffset * V0 + yMidOffset * V1 + zMidOffset * V2;

            Vector3d LBL = new Vector3d(xOffset, yOffset, zOffset);

            // In each corner name the three digits give the side along V0, V1 and V2, with 0 for
            // minus and 1 for plus.
            Vector3d _000 = center - LBL.x * V0 - LBL.y * V1 - LBL.z * V2;
            Vector3d _010 = center - LBL.x * V0 + LBL.y * V1 - LBL.z * V2;
            Vector3d _110 = center + LBL.x * V0 + LBL.y * V1 - LBL.z * V2;
            Vector3d _100 = center + LBL.x * V0 - LBL.y * V1 - LBL.z * V2;
            Vector3d _001 = center - LBL.x * V0 - LBL.y * V1 + LBL.z * V2;
            Vector3d _011 = center - LBL.x * V0 + LBL.y * V1 + LBL.z * V2;
            Vector3d _111 = center + LBL.x * V0 + LBL.y * V1 + LBL.z * V2;
            Vector3d _101 = center + LBL.x * V0 - LBL.y * V1 + LBL.z * V2;


            double lx = LBL.x;
            double ly = LBL.y;
            double lz = LBL.z;

            //guess the cubic orientation by examining the dimensions
            this.pcaLargestAxis = V0.Normalize();
            bool applyNegativeZ = false;
            // lx, ly and lz are the half extents along V0, V1 and V2. With lx=10, ly=2 and lz=1.5,
            // ratio2=0.2 and ratio3=0.75, so applyNegativeZ becomes true and pcaLargestAxis stays
            // V0. With lx=ly=lz=1, ratio1=2 and neither test passes, so it becomes V2.
            double ratio1 = (ly + lz) / lx;
            double ratio2 = ly / lx;
            double ratio3 = Math.Min(ly, lz) / Math.Max(ly, lz);

            if ((ratio3 > 0.5 && ratio2 < 0.5) || ratio1 < 0.1)
            {
                applyNegativeZ = true;
            }

            //find which axis is going to be z
            if (!applyNegativeZ)
            {
                pcaLargestAxis = V2.Normalize();
            }

            //create bounding box
            Point3[] pps1 = { new Point3(_000), new Point3(_010), new Point3(_110), new Point3(_100) };
            Point3[] pps2 = { new Point3(_001), new Point3(_011), new Point3(_111), new Point3(_101) };
            Polygon boxBottom = new Polygon(pps2);
            Polygon boxTop = new Polygon(pps1);

            this.boundingBox = new PolyProxy(boxTop, boxBottom);
            boundingBox.Compute3DInfo();
        }
        #endregion
        

        /// <summary>
        /// transform the model and box and handles.
        /// </summary>
        /// <param name="T"></param>
        public void Transform(Matrix4d T)
        {
            // The mesh, the box and the node's contact slots get the same matrix, so they stay
            // aligned. The box is the same object the node holds as boundingBox.
            this.mesh.Transform(T);
            this.boundingBox.Transform(T);

            TransformSlots(T);
        }

        /// <param name="T"></param>
        public void TransformSlots(Matrix4d T)
        {
            // The slots belong to the linked node, so node must be set, as every constructor does.
            foreach (Slot slot in this.node.contactSlots)
            {
                slot.Transform(T);
            }
        }

        public Vector3d GetScale()
        {
            // Returns a zero vector when no box exists. Otherwise it gives the absolute per-axis
            // difference of corners 6 and 0; for corners (0,0,0) and (2,1,3) the result is
            // (2,1,3).
            if (boundingBox == null) return new Vector3d();

            Vector3d diff = this.boundingBox.points3[6].pos - this.boundingBox.points3[0].pos;

            return new Vector3d(Math.Abs(diff.x), Math.Abs(diff.y), Math.Abs(diff.z));
        }

        public void ResetSlots()
        {
            // Slot.Reset restores each slot's saved contact points and centre and clears its used
            // flag.
            foreach (Slot slot in this.node.contactSlots)
            {
                slot.Reset();
            }
        }
    }
}
