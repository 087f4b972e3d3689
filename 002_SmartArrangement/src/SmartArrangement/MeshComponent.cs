/*
 * Holds one piece of a segmented mesh either as raw arrays (original vertex numbers, flat x,y,z
 * positions and face numbers in the source mesh) or as a Mesh. It builds boxes and PCA axes from
 * whichever of these is present. CreateMesh(Mesh) turns the raw arrays into a standalone mesh by
 * remapping source vertex numbers to local positions, while CreateMesh() merges the meshes of kids
 * instead. Transform and TransFromOld move the mesh, proxy and box together, and Clone deep-copies
 * the arrays and the mesh faces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;
using Accord.Statistics.Analysis;

namespace SmartArrangement
{
    public class MeshComponent
    {
        #region variables
        //-----this peace can be used for mesh, or can be replaced by face, vertex index        
        public int vertexCount;
        /// <summary>
        /// Flat x,y,z positions; entry i (at offset 3i) belongs to the source vertex
        /// vertexIndex[i], as CreateMesh(Mesh) assumes.
        /// </summary>
        public double[] vertexPos = null;
        /// <summary>
        /// Numbers of faces in the source mesh; CreateMesh(Mesh) reads face k at offsets 3k to 3k+2
        /// of that mesh's FaceIndex.
        /// </summary>
        public int[] faceIndex = null;
        public int[] vertexIndex = null;
        public Mesh mesh = null;
        //-----
        public ComponentType type = ComponentType.Meta;
        public int componentIndex = -1;
        public int colorIdx = 10;
        public bool isgroundcontact = false;
        public bool handled = false;
        public string name = "Unkown";
        /// <summary>
        /// Null until InitComponentGroupIndices runs.
        /// </summary>
        public List<int> componentsGroupIndices = null;
        
        public ComponentGraphNode node = null;
        public PolyProxy boundingBox = null;
        public PolyProxy proxy = null;

        public MeshComponent parent = null;
        public List<MeshComponent> adjComponents = null;
        public List<MeshComponent> kids = null;
        public List<MeshComponent> symmetryGroup = null;
        public List<Contact> contacts = null;        
        /// <summary>
        /// Filled by CalculatePCAxes.
        /// </summary>
        public Vector3d[] axes = new Vector3d[3]; // three axes through pca component analysis
        public int mainAxis = -1; // which axis, x, y or z is considered to be more "perpendicular" to the ground level
        public int originalMCidx = -1; // in case a mesh component has been cloned, we need to know where it came from
        #endregion

        /// <summary>
        /// Copies the lists into arrays. vertexCount is derived from the positions, so six doubles
        /// give 2 vertices whatever vindex holds.
        /// </summary>
        public MeshComponent(List<int> vindex, List<double> vpos, List<int> findex)
        {
            vertexIndex = vindex.ToArray();
            vertexPos = vpos.ToArray();
            faceIndex = findex.ToArray();
            vertexCount = vertexPos.Length / 3;
        }

        /// <summary>
        /// Stores the given arrays themselves, so changes the caller makes later show here. Clone
        /// copies the arrays before calling this.
        /// </summary>
        public MeshComponent(int[] vindex, double[] vpos, int[] findex)
        {
            vertexIndex = vindex;
            vertexPos = vpos;
            faceIndex = findex;
            vertexCount = vertexPos.Length / 3;
        }

        /// <summary>
        /// The raw arrays stay null, so CalculatePCAxes and FindPCABoundingBox return without doing
        /// anything for a component built this way.
        /// </summary>
        public MeshComponent(Mesh m)
        {
            mesh = m;
            FindBoundingBox();
        }

        /// <summary>
        /// Maximum Coordinates = Right Bounding Point of the bounding box
        /// </summary>
        /// <returns></returns>
        public Vector3d MaxCoord()
        {
            // Needs boundingBox to have been computed first, for example by FindBoundingBox.
            return boundingBox.points3[6].pos;
        }
        /// <summary>
        /// Minimum Coordinates = Left Bounding Point of the bounding box
        /// </summary>
        /// <returns></returns>
        public Vector3d MinCoord()
        {
            return boundingBox.points3[0].pos;
        }

        /// <summary>
        /// The list is created on first use, and a contact already present is not added again.
        /// </summary>
        public void AddContact(Contact c)
        {
            if (this.contacts == null)
                this.contacts = new List<Contact>();

            if(!contacts.Contains(c))
                this.contacts.Add(c);
        }

        #region find methods
        /// <summary>
        /// find bounding box about the mesh. 
        /// </summary>
        public void FindBoundingBox()
        {
            // The mesh's own extremes are used when a mesh exists; otherwise vertexPos is scanned.
            // With neither, the method returns and the old box is kept. vertexCount is refreshed
            // from vertexPos on the scan path.
            Vector3d maxPos = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            Vector3d minPos = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);

            if (this.mesh != null)
            {
                maxPos = this.mesh.MaxCoord();
                minPos = this.mesh.MinCoord();
            }
            else
            {
                if (this.vertexPos == null) return;
                this.vertexCount = this.vertexPos.Length / 3;

                int i = 0, j = 0;
                for (; i < vertexCount; i++, j += 3)
                {
                    Vector3d tvec = new Vector3d(vertexPos, j);
                    maxPos = Vector3d.Max(maxPos, tvec);
                    minPos = Vector3d.Min(minPos, tvec);
                }
            }
            
            // Same corner layout as CuboidMeshComponent.FindBoundingBox: boxTop at minimum z and
            // boxBottom at maximum z.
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

        public void CalculatePCAxes()
        {
            // Returns without changing axes when there are no raw positions. The loop below tests
            // vIdx, the row index, while vIdx3 moves through vertexPos three values at a time.
            if (vertexPos == null) return;
            vertexCount = vertexPos.Length / 3;
            // approximate the three principle axes of the component via pca
            int vcount = vertexCount;
            double[,] vtx = new double[vcount, 3];
            int vIdx = 0; // index to refer to the vertex
            double avgX = 0, avgY = 0, avgZ = 0;
            for (int vIdx3 = 0; vIdx < vcount; vIdx++, vIdx3 += 3)
            {
                // this is based on the vertex positions
                vtx[vIdx, 0] = vertexPos[vIdx3];
                vtx[vIdx, 1] = vertexPos[vIdx3 + 1];
                vtx[vIdx, 2] = vertexPos[vIdx3 + 2];
                avgX += vtx[vIdx, 0];
                avgY += vtx[vIdx, 1];
                avgZ += vtx[vIdx, 2];
            }
            avgX /= vcount;
            avgY /= vcount;
            avgZ /= vcount;
            Vector3d center = new Vector3d(avgX, avgY, avgZ);
            // Computes the principal component analysis

            PrincipalComponentAnalysis pca = new PrincipalComponentAnalysis(vtx, AnalysisMethod.Center);
            pca.Compute();
            // Fewer than three components cannot fill axes, so the method logs a message and
            // throws; axes keep their earlier values in that case.
            if (pca.Components.Count < 3)
            {
                // ERROR!
                Program.OutputText(" < 3 principle axies found!", true);
                throw new Exception();
            }
            // The axes are stored normalised, in the order the PCA reports its components.
            axes[0] = new Vector3d(pca.Components[0].Eigenvector, 0).Normalize();
            axes[1] = new Vector3d(pca.Components[1].Eigenvector, 0).Normalize();
            axes[2] = new Vector3d(pca.Components[2].Eigenvector, 0).Normalize();
        }

        /// <summary>
        /// find PCA bounding box about the mesh.  
        /// based on Implementing the PCA Transform (Mahalanobis transform / ZCA whitening)
        /// https://onlinecourses.science.psu.edu/stat505/node/53        
        /// </summary>
        public void FindPCABoundingBox()
        {
            // Works from vertexPos rather than from the mesh, and otherwise follows the same steps
            // as CuboidMeshComponent.FindPCABoundingBox, without choosing a largest axis.
            if (this.vertexPos == null) return;

            // let x1,xn denote the p-dimensional data vectors
            // store these into the columns of matrix X
            this.vertexCount = vertexPos.Length / 3;
            int meshvetexnumber = vertexCount;
            double[,] meshvertexarray = new double[meshvetexnumber, 3];
            int vidx = 0;

            //compute mean pos
            double xmean = 0.0, ymean = 0.0, zmean = 0.0;
            int otheridx = 0;
            for (; otheridx < meshvetexnumber; ++otheridx,
                    vidx += 3)
            {
                meshvertexarray[otheridx, 0] = (double)this.vertexPos[vidx];
                meshvertexarray[otheridx, 1] = (double)this.vertexPos[(vidx + 1)];
                meshvertexarray[otheridx, 2] = (double)this.vertexPos[(vidx + 2)];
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
            
            // The box needs three axes, so fewer than three components ends the method with a
            // logged message and an exception.
            if(pca.Components.Count < 3)
            {
                Program.OutputText(" < 3 principle axies found!", true);
                throw new Exception();
            }

            Vector3d V0 = new Vector3d(pca.Components[0].Eigenvector,0).Normalize();
            Vector3d V1 = new Vector3d(pca.Components[1].Eigenvector,0).Normalize();
            Vector3d V2 = new Vector3d(pca.Components[2].Eigenvector,0).Normalize();



            // where appxDistsAll is the transformed training data matrix
            double[,] appxDistsAll = pca.Transform(meshvertexarray, 3);

            // compute the axes from data range on principle axes
            double xAxisPos = double.MinValue;
            double xAxisNeg = double.MaxValue;
            double yAxisPos = double.MinValue;
            double yAxisNeg = double.MaxValue;
            double zAxisPos = double.MinValue;
            double zAxisNeg = double.MaxValue;

            // Finds the range of the projections along each principal component; the ranges set
            // the box's centre shift and half extents below.
            vidx = 0; otheridx = 0;
            for (; otheridx < meshvetexnumber; ++otheridx,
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
            double xOffset = (xAxisPos - xAxisNeg) / 2.0;

            double yMidOffset = (yAxisPos + yAxisNeg) / 2.0;
            double yOffset = (yAxisPos - yAxisNeg) / 2.0;

            double zMidOffset = (zAxisPos + zAxisNeg) / 2.0;
            double zOffset = (zAxisPos - zAxisNeg) / 2.0;

            center += xMidOffset * V0 + yMidOffset * V1 + zMidOffset * V2;



            Vector3d LBL = new Vector3d(xOffset, yOffset, zOffset);

            // The digits in each corner name give the minus (0) or plus (1) side along V0, V1 and
            // V2.
            Vector3d _000 = center - LBL.x * V0 - LBL.y * V1 - LBL.z * V2;
            Vector3d _010 = center - LBL.x * V0 + LBL.y * V1 - LBL.z * V2;
            Vector3d _110 = center + LBL.x * V0 + LBL.y * V1 - LBL.z * V2;
            Vector3d _100 = center + LBL.x * V0 - LBL.y * V1 - LBL.z * V2;
            Vector3d _001 = center - LBL.x * V0 - LBL.y * V1 + LBL.z * V2;
            Vector3d _011 = center - LBL.x * V0 + LBL.y * V1 + LBL.z * V2;
            Vector3d _111 = center + LBL.x * V0 + LBL.y * V1 + LBL.z * V2;
            Vector3d _101 = center + LBL.x * V0 - LBL.y * V1 + LBL.z * V2;

            
            Point3[] pps1 = { new Point3(_000), new Point3(_010), new Point3(_110), new Point3(_100) };
            Point3[] pps2 = { new Point3(_001), new Point3(_011), new Point3(_111), new Point3(_101) };
            Polygon boxBottom = new Polygon(pps2);
            Polygon boxTop = new Polygon(pps1);

            this.boundingBox = new PolyProxy(boxTop, boxBottom);
            boundingBox.Compute3DInfo();

        }
        #endregion

        #region create methods
        /// <summary>
        /// this method is doing reindex INSIDE.
        /// </summary>
        /// <param name="originalMesh"></param>
        public void CreateMesh(Mesh originalMesh)
        {
            // Maps each source vertex number to its position in vertexIndex. With vertexIndex
            // [10,4,7] the map is 10→0, 4→1, 7→2. A repeated source number makes Dictionary.Add
            // throw.
            Dictionary<int, int> vtxIndexDict = new Dictionary<int, int>();

            int i = 0;
            foreach (int idx in vertexIndex)
            {
                vtxIndexDict.Add(idx, i++);
            }

            //rebuild faceindex

            int[] tfaceIndex = new int[faceIndex.Length * 3];
            int j = 0;
            // Each listed face is read from the source mesh and renumbered. Face 5 reads
            // FaceIndex[15..17], so source (4,7,10) becomes (1,2,0). A face that uses a vertex
            // missing from vertexIndex throws a KeyNotFoundException.
            foreach (int idx in faceIndex)
            {
                int realidx = idx * 3;

                tfaceIndex[j] = vtxIndexDict[originalMesh.FaceIndex[realidx]];
                tfaceIndex[j + 1] = vtxIndexDict[originalMesh.FaceIndex[realidx + 1]];
                tfaceIndex[j + 2] = vtxIndexDict[originalMesh.FaceIndex[realidx + 2]];

                j += 3;
            }

            mesh = new Mesh(vertexPos, tfaceIndex);
        }

        /// <summary>
        /// note that kids should not be null
        /// </summary>
        public void CreateMesh()
        {
            // Does nothing when a mesh already exists or there are no kids. Kids without a mesh
            // are skipped, and the others are merged through Mesh.CreateMesh.
            if (mesh != null || this.kids == null) return;
            List<Mesh> tm = new List<Mesh>();
            foreach (MeshComponent cc in this.kids)
            {
                if (cc.mesh != null) tm.Add(cc.mesh);
            }
            this.mesh = Mesh.CreateMesh(tm);
        }
        #endregion        

        public void AddAdjComponent(MeshComponent mc)
        {
            // The list is created on first use, and a component already present is not added
            // again.
            if (this.adjComponents == null)
                this.adjComponents = new List<MeshComponent>();

            if (!adjComponents.Contains(mc))
                this.adjComponents.Add(mc);
        }

        public void InitComponentGroupIndices()
        {
            // Replaces any earlier list with one that holds only this component's own index.
            this.componentsGroupIndices = new List<int>();
            this.componentsGroupIndices.Add(this.componentIndex);
        }

        /// <summary>
        /// transform component from old position
        /// </summary>
        /// <param name="T"></param>
        public void TransFromOld(Matrix4d T)
        {
            // Each of mesh, proxy and box is moved only when it exists, so a component holding
            // only raw arrays is left unchanged.
            if (mesh != null) mesh.TransformFromOld(T);
            if (proxy != null) proxy.TransFromOld(T);
            if (boundingBox != null) boundingBox.TransFromOld(T);
        }

        public void Transform(Matrix4d T)
        {
            // Same null checks as TransFromOld. The raw vertexPos array is not touched here unless
            // the mesh shares it.
            if (mesh != null) mesh.Transform(T);
            if (proxy != null) proxy.Transform(T);
            if (boundingBox != null) boundingBox.Transform(T);
        }

        /// <summary>
        /// clone this mesh component
        /// </summary>
        /// <returns></returns>
        public Object Clone()
        {
            // vertexIndex, vertexPos and faceIndex must all be non-null, since each one is copied
            // into a new array.
            int[] _vertexIndex = new int[vertexIndex.Length];
            vertexIndex.CopyTo(_vertexIndex, 0);
            double[] _vertexPos = new double[vertexPos.Length];
            vertexPos.CopyTo(_vertexPos, 0);
            int[] _faceIndex = new int[faceIndex.Length];
            faceIndex.CopyTo(_faceIndex, 0);
            MeshComponent mc = new MeshComponent(_vertexIndex, _vertexPos, _faceIndex);
            // This component's mesh already uses local vertex indices, so its faces are copied
            // onto the cloned vertex positions.
            if (mesh != null) {
                int[] _meshFaceIndex = new int[mesh.FaceIndex.Length];
                mesh.FaceIndex.CopyTo(_meshFaceIndex, 0);
                mc.mesh = new Mesh(_vertexPos, _meshFaceIndex);
            }
            // The box is recomputed from the copy, using the new mesh if one was made and the
            // copied positions otherwise.
            mc.FindBoundingBox();
            // Only componentIndex, mainAxis and originalMCidx are carried over. node, contacts,
            // kids, axes, name, type and the other fields keep their defaults in the clone.
            mc.componentIndex = componentIndex;
            mc.mainAxis = mainAxis;
            mc.originalMCidx = originalMCidx;
            return mc;
        }
    }
}
