/*
 * Models feature curves, which are closed rings of keypoints tied to mesh vertices through each
 * keypoint's index, along with the per-keypoint coordinate frames built from them. Small holder
 * classes sit beside them for queued curve pairs, curve groups, reflective and rotational
 * symmetries of curves and proxies, and sampled user curves. A FeatureCurve reads keypoint
 * positions from its host proxy's FitMesh.VertexPos, a flat array of three doubles per vertex.
 * Encoding frames come from the step to the next keypoint and the proxy frame's normal. Control
 * frames are either built from the proxy frame or, for cuboids while the static needPartialEnlarge
 * is set, built per quarter of the ring and then stretched by comparing current vertex distances
 * with hostProxy.fittedPosition. The uniform update path writes into an existing controlFrame
 * array, so ComputeControlFrame has to run before it.
 */
using System;
using SmartArrangement;
using System.Collections.Generic;
using MyGeometry;


namespace SmartArrangement
{
	//A feature curve is a ring on the proxy mesh surface
	public class FeatureCurve{
        public static int currCurveIndex = 0;

		public int globalId = -1;
		//keypoints lies ON the feature curve, positions are along the curve, but they can be exactly ON the real mesh surface
		public List<KeyPoint> keyPoints = new List<KeyPoint>();
		
		//patch info
		public List<FeatureCurve> orthogonalPartners = null; //For now, only orthogonal group has partners, orthogonal curves come in groups of size 3
		/// <summary>
		/// Rebuilt from reflectiveSymmetries by GetSymmetryPartners, as rotationalPartners is from
		/// rotationalSymmetries; both hold only the other curves, never this one.
		/// </summary>
		public List<FeatureCurve> reflectivePartners = new List<FeatureCurve>();
		public List<FeatureCurve> rotationalPartners = new List<FeatureCurve>();
		
		public Proxy hostProxy = null; //for chord (L-proxy), meaningless for others
		public bool hasCoplarnarRelations = false; //should be considered only for fixed proxy cuboids
		public bool isFixed = false;
        public int inProxyIndex = -1;
        public int propagatorId = -1;
        public bool isFixingXScale = false, isFixingYScale = false, isFixingZScale = false;
        public bool positionUpdated = false;


        /// <summary>
        /// Each reflective record names this curve as member1 or member2, and each rotational
        /// record lists it among its members; the partner lookups find the other curves by skipping
        /// this one.
        /// </summary>
        public List<CurveReflectiveSymmetry> reflectiveSymmetries = new List<CurveReflectiveSymmetry>();
        public List<CurveRotationalSymmetry> rotationalSymmetries = new List<CurveRotationalSymmetry>();

        //for query interface
        public static bool needPartialEnlarge = false;

        public int concentricGroupId = -1;
        public int coplanarGroupId = -1;
        public int parallelGroupId = -1;
        public int similarityGroupId = -1;

        public bool propagated = false;
        public bool visited = false;
        public bool bridged = false;
        public double radius = -1;
        public int propagateIndex = -1;
		public int index = -1; //global index
		public int oldId = -1;//for saving

        //for disjoint proxy transfer
        public MyGeometry.Vector3d centroid;
        public MyGeometry.Vector3d oldCentroid;
        /// <summary>
        /// The update methods divide scale by initialScale per axis; when the two vectors are equal
        /// every ratio is 1 and no stretching is applied.
        /// </summary>
        public MyGeometry.Vector3d scale;
        public MyGeometry.Vector3d oldScale;
        public MyGeometry.Vector3d initialScale;
		
        //Coordinate frame: N->z, b1->x, r2->y (RHS)
		public LocalFrame frame = null; //the proxy box's local frame
		/// <summary>
		/// One frame per keypoint, indexed like keyPoints, filled by ComputeControlFrame or
		/// ComputeControlFrameBySegments and overwritten by the update methods.
		/// </summary>
		public LocalFrame[] controlFrame = null; //fit to keypoints
        /// <summary>
        /// Allocated by the first ComputeEncodeFrames call, sized to the keypoint count at that
        /// moment.
        /// </summary>
        public LocalFrame[] encodingFrame = null;

        public List<Edge> bridges = null;

        /// <summary>
        /// Only the host and the in-proxy index are set here; keypoints, frames, symmetries and
        /// scales are filled in afterwards by other code.
        /// </summary>
        public FeatureCurve(Proxy host, int id)
        {
            hostProxy = host;
            inProxyIndex = id;
        }

        /// <summary>
        /// Hands each symmetric partner curve to its own host proxy through SetHandleCurve, so a
        /// change driven by this curve can reach its partners.
        /// </summary>
        public void DiliverSymmetryHandles()
        {
            Proxy host = hostProxy;
            //Reflective
            foreach (var symm in reflectiveSymmetries)
            {
                // A reflective record stores the pair in either order, so the partner is whichever
                // member is not this curve.
                var otherCurve = (symm.member1 == this) ? symm.member2 : symm.member1;
                // A reflective partner on the same proxy as this curve is skipped; the rotational
                // loop below has no such check.
                if (otherCurve.hostProxy != hostProxy)
                    otherCurve.hostProxy.SetHandleCurve(otherCurve);
            }
            //Rotational
            foreach (var symm in rotationalSymmetries)
            {
                foreach (var rotMember in symm.members)
                {
                    FeatureCurve otherCurve = rotMember;
                    if (otherCurve != this)
                    {
                        //sphere rot symm: axis enlarge proxy
                        otherCurve.hostProxy.AllowAxisEnlarge = true;
                        otherCurve.hostProxy.SetHandleCurve(otherCurve);
                    }
                }
            }
        }
        //NOT symmetry group, just symmetry partners, and handle curves
        public void GetSymmetryPartners()
        {
            // Clearing first keeps repeated calls from piling up entries; a curve that appears in
            // two symmetry records is still added twice.
            reflectivePartners.Clear();
            rotationalPartners.Clear();
            foreach (var symm in this.reflectiveSymmetries)
            {
                var otherCurve = (symm.member1 == this) ? symm.member2 : symm.member1;
                reflectivePartners.Add(otherCurve);
            }
            //Rotational
            foreach (var symm in this.rotationalSymmetries)
            {
                foreach (var rotMember in symm.members)
                {
                    FeatureCurve otherCurve = rotMember;
                    if (otherCurve != this)
                    {
                        rotationalPartners.Add(otherCurve);
                    }
                }
            }
        }		

		/// <summary>
		/// Builds one frame per keypoint: b1 along the step to the following keypoint, N taken from
		/// the proxy frame, and b2 perpendicular to both; the ring wraps so the last keypoint steps
		/// back to the first.
		/// </summary>
		public void ComputeEncodeFrames(bool firsttime)
		{
			int curveSize = keyPoints.Count;
            // Allocated only once, so later calls reuse the same LocalFrame objects and only
            // overwrite their axes.
            if (encodingFrame == null)
            {
                encodingFrame = new LocalFrame[curveSize];
                for (int j = 0; j < curveSize; j++)
                {
                    encodingFrame[j] = new LocalFrame();
                }
            }

			for(int j=0; j<curveSize; ++j)
			{
				// Despite the names, nextLocalId is the preceding index and prevLocalId the
				// following one, both wrapping: with 8 keypoints, j=0 gives 7 and 1, and j=7 gives
				// 6 and 0.
				int nextLocalId = (curveSize+j-1) % curveSize;
				int prevLocalId = (j+1) % curveSize;
				
				Vector3d prevPos = keyPoints[nextLocalId].pos;
				Vector3d myPos = keyPoints[j].pos;
				Vector3d nextPos = keyPoints[prevLocalId].pos;
				
				// Because nextPos is the following keypoint, b1 points forward along the ring from
				// this keypoint.
				Vector3d b1 = (nextPos-myPos).Normalize();
				Vector3d N = frame.N.Normalize();
				
				// Crossing N with b1 gives an axis perpendicular to both, completing the frame in
				// the order b1, b2, N.
				Vector3d b2 = N.Cross(b1).Normalize();
				
				// When any axis has a NaN x component, this frame keeps its previous axes and only
				// an error line is written, so one bad keypoint does not fill the frame with NaN.
				if(double.IsNaN(b1.x) || double.IsNaN(b2.x) || double.IsNaN(N.x))
				{
                    Program.OutputText("Error in updating encoding frame! curve: " + index, true);
				}
				else
				{
					encodingFrame[j].b1 = b1;
					encodingFrame[j].b2 = b2;
					encodingFrame[j].N = N;
				}
                // On the first pass Copy is called on every frame, including any left unchanged by
                // the NaN branch above.
                if (firsttime)
                {
                    encodingFrame[j].Copy();
                }
			}
		}		
		
		/// <summary>
		/// Gives every keypoint the proxy frame's three axes, or hands cuboids over to the
		/// per-quarter version while the static needPartialEnlarge is set.
		/// </summary>
		public void ComputeControlFrame()
		{
            if (needPartialEnlarge && (hostProxy.type == Proxy.ProxyType.Cuboid))
            {
                ComputeControlFrameBySegments();
                return;
            }
			int curveSize = keyPoints.Count;
			// An existing array is reused, so its length is whatever it was when first allocated.
			if(controlFrame == null)
				controlFrame = new LocalFrame[curveSize];
			for(int j=0; j<curveSize; ++j)
			{
				controlFrame[j] = new LocalFrame();
				// Every entry gets the same axes, so in this mode all keypoints share one control
				// frame.
				controlFrame[j].b1 = new Vector3d(frame.b1);
				controlFrame[j].b2 = new Vector3d(frame.b2);
				controlFrame[j].N = new Vector3d(frame.N);
                controlFrame[j].Copy();
			}
		}

        /// <summary>
        /// Splits the ring into four quarters that start at keypoints 0, n/4, n/2 and 3n/4, and
        /// gives every keypoint in a quarter the direction from its quarter's start corner to the
        /// next one. With n=10 the starts are 0, 2, 5 and 7, so the quarters are [0,2), [2,5),
        /// [5,7) and [7,10).
        /// </summary>
        public void ComputeControlFrameBySegments()
        {
            int keyPointCount = keyPoints.Count;
            controlFrame = new LocalFrame[keyPointCount];
            int index0 = 0;
            int index1 = keyPointCount / 4;
            int index2 = keyPointCount / 2;
            int index3 = keyPointCount * 3 / 4;
            // VertexPos holds x, y, z per vertex in a row, so a keypoint's vertex starts at
            // index*3.
            double[] mP = hostProxy.FitMesh.VertexPos;
            Vector3d v0 = new Vector3d(mP, keyPoints[index0].index * 3);
            Vector3d v1 = new Vector3d(mP, keyPoints[index1].index * 3);
            Vector3d v2 = new Vector3d(mP, keyPoints[index2].index * 3);
            Vector3d v3 = new Vector3d(mP, keyPoints[index3].index * 3);
            Vector3d b1_1 = (v1 - v0).Normalize();
            Vector3d b1_2 = (v2 - v1).Normalize();
            Vector3d b1_3 = (v3 - v2).Normalize();
            // The last side closes the ring, running from the fourth corner back to the first.
            Vector3d b1_4 = (v0 - v3).Normalize();

            // All four quarters share the proxy frame's normal; only b1 and b2 differ between
            // them.
            Vector3d N = this.frame.N.Normalize();
            int i = 0;
            // i carries over between loops, and the four ranges together cover every keypoint
            // exactly once.
            for (; i < index1; i++)
            {
                LocalFrame controlFrame = new LocalFrame();
                controlFrame.b1 = b1_1;
                controlFrame.N = N;
                controlFrame.b2 = N.Cross(b1_1).Normalize();
                controlFrame.Copy();
                this.controlFrame[i] = controlFrame;
            }

            for (i = index1; i < index2; i++)
            {
                LocalFrame controlFrame = new LocalFrame();
                controlFrame.b1 = b1_2;
                controlFrame.N = N;
                controlFrame.b2 = N.Cross(b1_2).Normalize();
                controlFrame.Copy();
                this.controlFrame[i] = controlFrame;
            }

            for (i = index2; i < index3; i++)
            {
                LocalFrame controlFrame = new LocalFrame();
                controlFrame.b1 = b1_3;
                controlFrame.N = N;
                controlFrame.b2 = N.Cross(b1_3).Normalize();
                controlFrame.Copy();
                this.controlFrame[i] = controlFrame;
            }

            for (i = index3; i < keyPointCount; i++)
            {
                LocalFrame controlFrame = new LocalFrame();
                controlFrame.b1 = b1_4;
                controlFrame.N = N;
                controlFrame.b2 = N.Cross(b1_4).Normalize();
                controlFrame.Copy();
                this.controlFrame[i] = controlFrame;
            }
        }

        /// <summary>
        /// Stretches the control frames by the ratio of scale to initialScale, expressed in the
        /// proxy frame's axes. In segment mode it instead rebuilds the frames from the current
        /// sides and stretches each quarter from measured distances.
        /// </summary>
        public void UpdateControlFrame()
        {
            // The rebuild comes first so that each segment's rotation is taken from frames aligned
            // with the current corner positions.
            if (needPartialEnlarge && (hostProxy.type == Proxy.ProxyType.Cuboid))
            {
                ComputeControlFrameBySegments();
                UpdateControlFrameBySegments();
                return;
            }


			Vector3d newS = this.scale;
			Vector3d oldS = this.initialScale;
			double xratio = newS.x/oldS.x;
			double yratio = newS.y/oldS.y;
			double zratio = newS.z/oldS.z;
            // A sphere is scaled uniformly by its x ratio, whatever the y and z scales hold.
            if (hostProxy.type == Proxy.ProxyType.Sphere)
            {
                yratio = zratio = xratio;
            }
			//policy: decompose scaling matrix into a non-uniform componet "C-Mat", and a uniform component "U-Mat"
			//workflow: first U, then C
			Matrix4d scalingMat = Matrix4d.IdentityMatrix();
			Matrix4d cscalingMat = Matrix4d.IdentityMatrix();
			
			// Ratios within 0.1% of 1 count as unchanged: with scale (1.0005, 1, 1) over
			// initialScale (1, 1, 1), no axis passes, cscalingMat stays identity and the frames
			// come out as the orthonormalized proxy axes.
			double threshold = 0.001;
			double ratioX = Math.Abs(1.0-xratio);
			double ratioY = Math.Abs(1.0-yratio);
			double ratioZ = Math.Abs(1.0-zratio);

			//construct local coordinate frame
			Vector3d b1 = frame.b1.Normalize();
			Vector3d b2 = frame.b2.Normalize();
			Vector3d N = frame.N.Normalize();
			
			// Rebuilding b2 from N and b1, then b1 from b2 and N, makes the three axes mutually
			// perpendicular even if the stored frame was skewed.
			b2 = N.Cross(b1).Normalize();
			b1 = b2.Cross(N).Normalize();

			if(ratioX > threshold || ratioY > threshold || ratioZ > threshold)
			{
				//planar (y, z) enlarging non-uniform enlarging along x				
				scalingMat = Matrix4d.ScalingMatrix(xratio, yratio, zratio);
				
				Matrix4d rotMat = new Matrix4d(new Matrix3d(b1, b2, N));
				rotMat[3, 3] = 1.0;
				rotMat = rotMat.Transpose();
				// Conjugating the scaling by the matrix of frame axes applies the x, y and z
				// ratios in the frame's basis instead of the world axes.
				cscalingMat = rotMat.Inverse()*scalingMat * rotMat;
			}
			LocalFrame cframe = new LocalFrame();
			
			// A w of 0 makes each axis transform as a direction. The results are not normalized,
			// so their lengths carry the stretch.
			cframe.b1 = (cscalingMat*new Vector4d(b1, 0)).XYZ();
			cframe.b2 = (cscalingMat*new Vector4d(b2, 0)).XYZ();
			cframe.N = (cscalingMat*new Vector4d(N, 0)).XYZ();
			// Each keypoint gets its own clone, so a later change to one control frame does not
			// reach the others.
			for(int j=0; j<controlFrame.Length; ++j)
			{
                controlFrame[j] = cframe.Clone() as LocalFrame;
			}
		}

        /// <summary>
        /// Stretches each quarter's control frames separately. Along the side the factor is current
        /// corner distance over fitted corner distance. Across the ring and toward the opposite
        /// curve the factors come from per-keypoint distances, measured in the same way against the
        /// fitted reference at the segment start. Expects ComputeControlFrameBySegments to have
        /// just run, as UpdateControlFrame arranges.
        /// </summary>
        public void UpdateControlFrameBySegments()
        {
            int keyPointCount = keyPoints.Count;
            // Same quarter starts as ComputeControlFrameBySegments, so segment i here matches side
            // i there.
            int[] keyPointSegmentIndices = { 0, keyPointCount / 4, keyPointCount / 2, keyPointCount * 3 / 4 };
            double[] fittedPosition = this.hostProxy.fittedPosition;
            double[] vertexPosition = this.hostProxy.FitMesh.VertexPos;
            int index0 = keyPoints[keyPointSegmentIndices[0]].index*3;
            int index1 = keyPoints[keyPointSegmentIndices[1]].index*3;
            int index2 = keyPoints[keyPointSegmentIndices[2]].index*3;
            int index3 = keyPoints[keyPointSegmentIndices[3]].index*3;
            Vector3d p0 = new Vector3d(vertexPosition, index0);
            Vector3d p1 = new Vector3d(vertexPosition, index1);
            Vector3d p2 = new Vector3d(vertexPosition, index2);
            Vector3d p3 = new Vector3d(vertexPosition, index3);
            Vector3d fitted_p0 = new Vector3d(fittedPosition, index0);
            Vector3d fitted_p1 = new Vector3d(fittedPosition, index1);
            Vector3d fitted_p2 = new Vector3d(fittedPosition, index2);
            Vector3d fitted_p3 = new Vector3d(fittedPosition, index3);

            double[] ratio = new double[4];
            // Current side length over fitted side length: a side fitted at 2.0 and now 2.4 long
            // gives a ratio of 1.2.
            ratio[0] = (p1 - p0).Length()/(fitted_p1 - fitted_p0).Length();
            ratio[1] = (p2 - p1).Length() / (fitted_p2 - fitted_p1).Length();
            ratio[2] = (p3 - p2).Length() / (fitted_p3 - fitted_p2).Length();
            ratio[3] = (p0 - p3).Length() / (fitted_p0 - fitted_p3).Length();
            double zRatio = scale.z / initialScale.z;
            double threshold = 0.001;
            for (int i = 0; i < 4; i++)
            {
                // Snapping near-1 ratios to exactly 1 keeps tiny numeric drift from stretching the
                // frames.
                if(Math.Abs(1.0-ratio[i])<threshold)
                {
                    ratio[i] = 1.0;
                }
            }
            if(Math.Abs(1.0-zRatio)<threshold)
            {
                zRatio = 1.0;
            }


            for (int i = 0; i < 4; ++i )
            {
                int start_pointIndex = keyPointSegmentIndices[i];
                // The fourth segment's end would wrap to 0, so it is set to the keypoint count to
                // cover the tail of the ring.
                int end_pointIndex = keyPointSegmentIndices[(i + 1)%4];
                if (i == 3)
                    end_pointIndex = keyPointCount;

                Vector3d N = frame.N.Normalize();
                // The rotation uses the frame at the segment start; after
                // ComputeControlFrameBySegments every frame in a segment has those same axes.
                Vector3d b1 = controlFrame[start_pointIndex].b1;
                Vector3d b2 = controlFrame[start_pointIndex].b2;

                Matrix4d rotMat = new Matrix4d(new Matrix3d(b1, b2, N));
                rotMat[3, 3] = 1.0;
                rotMat = rotMat.Transpose();
                // The y entry starts at 1 and is overwritten per keypoint below. The matrix is
                // reset for each keypoint, so an override made for one point doesn't carry over
                // to the following points in the same segment.
                Matrix4d scalingMat = Matrix4d.ScalingMatrix(ratio[i], 1, zRatio);
                Matrix4d cscalingMat = rotMat.Inverse() * scalingMat * rotMat;

                // Both reference distances are measured once, at the segment start and in fitted
                // positions, and are then compared against each keypoint's current distances.
                int oppositeIndex = GetOppositePointIndex(start_pointIndex);
                double oriOppositeDist1 = (new Vector3d(fittedPosition, keyPoints[start_pointIndex].index * 3) - new Vector3d(fittedPosition, keyPoints[oppositeIndex].index * 3)).Length();
                FeatureCurve orthoCurve = (hostProxy.GetOppositeCurve(this));
                // Indexes the opposite curve with this curve's keypoint index, so that curve needs
                // at least as many keypoints.
                double oriOppositeDist2 = (new Vector3d(fittedPosition, keyPoints[start_pointIndex].index * 3) - new Vector3d(fittedPosition, orthoCurve.keyPoints[start_pointIndex].index * 3)).Length();

                for (int j=start_pointIndex;j<end_pointIndex;j++)
                {
                    scalingMat = Matrix4d.ScalingMatrix(ratio[i], 1, zRatio);
                    cscalingMat = rotMat.Inverse() * scalingMat * rotMat;
                    int j_oppositeIndex = GetOppositePointIndex(j);
                    double vertexOppositeDist = (new Vector3d(vertexPosition, keyPoints[j_oppositeIndex].index * 3) - new Vector3d(vertexPosition, keyPoints[j].index * 3)).Length();
                    // Example: a fitted reference of 2.0 and a current opposite distance of 2.5
                    // give 1.25, which passes the threshold and replaces the y entry.
                    double oppositeRatio = vertexOppositeDist / oriOppositeDist1;

                    double vertexOppositeDist2 = (new Vector3d(vertexPosition, keyPoints[j].index * 3) - new Vector3d(vertexPosition, orthoCurve.keyPoints[j].index * 3)).Length();
                    double oppositeRatio2 = vertexOppositeDist2 / oriOppositeDist2;

                    bool needUpdate = false;

                    if (Math.Abs(1 - oppositeRatio) > threshold)
                    {
                        needUpdate = true;
                        scalingMat[1, 1] = oppositeRatio;
                    }
                    if (Math.Abs(1 - oppositeRatio2) > threshold)
                    {
                        needUpdate = true;
                        // This replaces the zRatio taken from scale for this keypoint only.
                        scalingMat[2, 2] = oppositeRatio2;
                    }

                    if(needUpdate)
                    {
                        // When neither distance ratio passes the threshold, the matrix built from
                        // the side ratio and zRatio is kept.
                        cscalingMat = rotMat.Inverse()*scalingMat*rotMat;
                    }
                    
                    // temp refers to the same LocalFrame object as controlFrame[j]; each line
                    // reads only the axis it writes, so the order of the three lines does not
                    // matter.
                    LocalFrame temp = controlFrame[j];
                    controlFrame[j].b1 = (cscalingMat * new Vector4d(temp.b1, 0)).XYZ();
                    controlFrame[j].b2 = (cscalingMat*new Vector4d(temp.b2,0)).XYZ();
                    controlFrame[j].N = (cscalingMat * new Vector4d(temp.N, 0)).XYZ();
                }
            
            }
        
        }


        //old version
        public void UpdateControlFrameBySegments_old()
        {
            // Applies the whole-curve ratios of scale to initialScale to every keypoint, using
            // each segment's start frame for the rotation.
            int keyPointCount = keyPoints.Count;
            int[] keyPointSegmentIndices = { 0, keyPointCount / 4, keyPointCount / 2, keyPointCount * 3 / 4 };
            
            double[] fittedPosition = this.hostProxy.fittedPosition;
            double[] vertexPosition = this.hostProxy.FitMesh.VertexPos;
            int index0 = keyPoints[keyPointSegmentIndices[0]].index * 3;
            int index1 = keyPoints[keyPointSegmentIndices[1]].index * 3;
            int index2 = keyPoints[keyPointSegmentIndices[2]].index * 3;
            int index3 = keyPoints[keyPointSegmentIndices[3]].index * 3;
            Vector3d p0 = new Vector3d(vertexPosition, index0);
            Vector3d p1 = new Vector3d(vertexPosition, index1);
            Vector3d p2 = new Vector3d(vertexPosition, index2);
            Vector3d p3 = new Vector3d(vertexPosition, index3);
            Vector3d fitted_p0 = new Vector3d(fittedPosition, index0);
            Vector3d fitted_p1 = new Vector3d(fittedPosition, index1);
            Vector3d fitted_p2 = new Vector3d(fittedPosition, index2);
            Vector3d fitted_p3 = new Vector3d(fittedPosition, index3);

            double[] ratio = new double[4];
            ratio[0] = (p1 - p0).Length()/(fitted_p1 - fitted_p0).Length();
            ratio[1] = (p2 - p1).Length() / (fitted_p2 - fitted_p1).Length();
            ratio[2] = (p3 - p2).Length() / (fitted_p3 - fitted_p2).Length();
            ratio[3] = (p0 - p3).Length() / (fitted_p0 - fitted_p3).Length();
            double zRatio = scale.z / initialScale.z;
            double threshold = 0.001;
            for (int i = 0; i < 4; i++)
            {
                if(Math.Abs(1.0-ratio[i])<threshold)
                {
                    ratio[i] = 1.0;
                }
            }
            if(Math.Abs(1.0-zRatio)<threshold)
            {
                zRatio = 1.0;
            }
            double initialScale_x = initialScale.x;
            double initialScale_y = initialScale.y;
            double initialScale_z = initialScale.z;
            double scale_x = scale.x;
            double scale_y = scale.y;
            double scale_z = scale.z;
            double xBaryRatio = scale_x / initialScale_x;
            double yBaryRatio = scale_y / initialScale_y;
            double zBaryRatio = scale_z / initialScale_z;


            for (int i = 0; i < 4; ++i )
            {
                int start_pointIndex = keyPointSegmentIndices[i];
                int end_pointIndex = keyPointSegmentIndices[(i + 1)%4];
                if (i == 3)
                    end_pointIndex = keyPointCount;
                Vector3d N = frame.N.Normalize();
                Vector3d b1 = controlFrame[start_pointIndex].b1;
                Vector3d b2 = controlFrame[start_pointIndex].b2;
                Matrix4d rotMat = new Matrix4d(new Matrix3d(b1, b2, N));
                rotMat[3, 3] = 1.0;
                rotMat = rotMat.Transpose();
                // The scaling is the same for all four segments, so only the rotation changes from
                // one segment to the next.
                Matrix4d scalingMat = Matrix4d.ScalingMatrix(xBaryRatio, yBaryRatio, zBaryRatio);
                Matrix4d cscalingMat = rotMat.Inverse() * scalingMat * rotMat;
                for (int j=start_pointIndex;j<end_pointIndex;j++)
                {
                    LocalFrame temp = controlFrame[j];
                    controlFrame[j].b1 = (cscalingMat * new Vector4d(temp.b1, 0)).XYZ();
                    controlFrame[j].b2 = (cscalingMat*new Vector4d(temp.b2,0)).XYZ();
                    controlFrame[j].N = (cscalingMat * new Vector4d(temp.N, 0)).XYZ();
                }
            
            }
        }

        /// <summary>
        /// Maps a keypoint to its partner across the ring using quarters of q = n/4 points: even
        /// quarters map i to 3q-i, odd quarters to (5q-i) mod n. With n=16, 1 maps to 11, 5 to 15,
        /// 9 to 3 and 13 to 7. With fewer than four keypoints q is 0 and the integer division
        /// throws.
        /// </summary>
        private int GetOppositePointIndex(int i)
        {
            int keyPointCount = keyPoints.Count;
            int quarterIndex = keyPointCount / 4;
            
            int segmentIndex = i/quarterIndex;
            if(segmentIndex % 2 == 0)
            {
                return quarterIndex * 3 - i;
            }
            else
            {
                return (quarterIndex * 5 - i) % keyPointCount;
            }
        }

        /// <summary>
        /// Pulls each keypoint position from its mesh vertex, the reverse of UpdateMeshPos.
        /// </summary>
        public void UpdateKeyPointsPos()
        {
            double[] meshComPosi = hostProxy.FitMesh.VertexPos;
            foreach(var keyP in keyPoints)
            {
                keyP.pos = new Vector3d(meshComPosi, keyP.index * 3);
            }
        }
		
        /// <summary>
        /// Writes keypoint positions into the array returned by VertexPos, three doubles per vertex
        /// at index*3.
        /// </summary>
        public void UpdateMeshPos()
        {
            double[] meshComPosi = hostProxy.FitMesh.VertexPos;
            foreach (var keyP in keyPoints)
            {
                int idx = keyP.index * 3;
                meshComPosi[idx] = keyP.pos.x;
                meshComPosi[idx + 1] = keyP.pos.y;
                meshComPosi[idx + 2] = keyP.pos.z;
            }
        }

        /// <summary>
        /// For a cuboid, averages only the four quarter-start keypoints; for other proxies,
        /// averages all keypoints.
        /// </summary>
        public Vector3d GetCentroid()
        {
            Vector3d _center = new Vector3d();
            int key_num = keyPoints.Count;
            if (hostProxy.type == Proxy.ProxyType.Cuboid)
            {
                // With 12 keypoints the averaged corners are keypoints 0, 3, 6 and 9.
                int keyNum_perCurve = key_num / 4;
                int j = 0;
                int key_idx = 0;
                for (; j < 4; j++, key_idx += keyNum_perCurve)
                {
                    _center += keyPoints[key_idx].pos;
                }
                _center /= 4.0;
            }
            else
            {
                for (int j = 0; j < key_num; j++)
                {
                    _center += keyPoints[j].pos;
                }
                _center /= key_num;
            }
            return _center;
        }

        /// <summary>
        /// Averages HelperFunction.Dist2Line of center against each consecutive keypoint pair, with
        /// quarters 0 and 2 in one sum and quarters 1 and 3 in the other; z is taken from scale.z.
        /// </summary>
        public Vector3d GetXYZScale(Vector3d center)
        {
            int key_num = keyPoints.Count;
            int keyNum_perCurve = key_num / 4;
            double ori_xScale = 0.0;
            double ori_yScale = 0.0;
            //y
            for (int i = 0; i < keyNum_perCurve; i++)
            {
                Vector3d src_1 = keyPoints[i].pos;
                Vector3d src_2 = keyPoints[i + 1].pos;
                double dist;
                dist = HelperFunction.Dist2Line(center, src_1, src_2);

                ori_xScale += dist;
            }
            for (int i = 0 + keyNum_perCurve * 2; i < keyNum_perCurve * 3; i++)
            {
                Vector3d src_1 = keyPoints[i].pos;
                Vector3d src_2 = keyPoints[i + 1].pos;
                double dist;
                dist = HelperFunction.Dist2Line(center, src_1, src_2);
                ori_xScale += dist;
            }
            // The divisor is integer n/2: with n=8, each sum covers four pairs and is divided by
            // 4.
            ori_xScale /= (key_num / 2);


            //x
            for (int i = keyNum_perCurve; i < keyNum_perCurve * 2; i++)
            {
                Vector3d src_1 = keyPoints[i].pos;
                Vector3d src_2 = keyPoints[i + 1].pos;
                double dist;
                dist = HelperFunction.Dist2Line(center, src_1, src_2);
                ori_yScale += dist;
            }
            for (int i = keyNum_perCurve * 3; i < key_num; i++)
            {
                Vector3d src_1 = keyPoints[i].pos;
                // The final pair wraps from the last keypoint back to the first.
                Vector3d src_2 = keyPoints[(i + 1) % key_num].pos;
                double dist;
                dist = HelperFunction.Dist2Line(center, src_1, src_2);
                ori_yScale += dist;
            }
            ori_yScale /= (key_num / 2);
            // The sum over quarters 1 and 3 goes into x and the sum over quarters 0 and 2 into y.
            Vector3d result = new Vector3d(ori_yScale, ori_xScale, scale.z);
            return result;
        }
    }

    //FeatureCurvePair is used in prority_queue
    public class FeatureCurvePair : PriorityQueueElement, IComparable<PriorityQueueElement>
    {
        public FeatureCurve p = null;
        public FeatureCurve q = null;
        public double distance = 0.0;
        /// <summary>
        /// Slot in the priority queue, read and written through PQIndex.
        /// </summary>
        int pqIndex = -1;

        public FeatureCurvePair(FeatureCurve i, FeatureCurve j, double dis)
        {
            p = i;
            q = j;
            distance = dis;
        }
		
		public int PQIndex{
			get{return pqIndex;}
			set{pqIndex = value;}
		}
		
        /// <summary>
        /// Orders pairs by ascending distance, so the closest pair ranks first; obj is expected to
        /// be a FeatureCurvePair.
        /// </summary>
        public int CompareTo(PriorityQueueElement obj)
        {
            FeatureCurvePair item = obj as FeatureCurvePair;
            if (distance < item.distance) return -1;
            else if (distance > item.distance) return 1;
            else return 0;
        }
    }

    /// <summary>
    /// A set of curves sharing a relation style, with a plane normal and flags recording whether
    /// the group has been propagated or optimized.
    /// </summary>
    public class FeatureCurveGroup
    {
        public List<FeatureCurve> members = new List<FeatureCurve>();
        public Vector3d planeNormal;
        public GroupStyle style = GroupStyle.None;
        public int id = -1;

        public bool propagated = false;
        public bool optimized = false;

        public FeatureCurveGroup(List<FeatureCurve> g, int _id)
        {
            // Stores the caller's list itself, so later changes to that list show up in members.
            members = g;
            id = _id;
        }
    }

    /// <summary>
    /// Pairs two curves mirrored across a plane given by a center and a normal; the order of
    /// member1 and member2 carries no meaning for the partner lookups.
    /// </summary>
    public class CurveReflectiveSymmetry
    {
        public Vector3d planeCenter, planeNormal;
        public FeatureCurve member1 = null, member2 = null;

        public CurveReflectiveSymmetry()
        { }

        public CurveReflectiveSymmetry(FeatureCurve i, FeatureCurve j)
        {
            member1 = i;
            member2 = j;
        }

        public void SetMirror(Vector3d c, Vector3d n)
        {
            planeCenter = c;
            planeNormal = n;
        }
    }

    /// <summary>
    /// Ties curves that map onto one another by rotation about an axis through a center by a given
    /// angle.
    /// </summary>
    public class CurveRotationalSymmetry
    {
        public Vector3d rotCenter, rotAxis;
        /// <summary>
        /// Null until set through the constructor; the partner lookups iterate it, so it has to be
        /// assigned first.
        /// </summary>
        public List<FeatureCurve> members = null;
        public double rotAngle = 0;

        public CurveRotationalSymmetry() { }

        public CurveRotationalSymmetry(List<FeatureCurve> membrs)
        {
            members = membrs;
        }

        public void SetRotInfos(Vector3d c, Vector3d axis, double angle)
        {
            rotCenter = c;
            rotAxis = axis;
            rotAngle = angle;
        }
    }

    /// <summary>
    /// The proxy counterpart of CurveReflectiveSymmetry, pairing two proxies across a mirror plane.
    /// </summary>
    public class ProxyReflectiveSymmetry
    {
        public Vector3d planeCenter, planeNormal;
        public Proxy member1 = null, member2 = null;

        public ProxyReflectiveSymmetry()
        { }

        public ProxyReflectiveSymmetry(Proxy i, Proxy j)
        {
            member1 = i;
            member2 = j;
        }

        public void SetMirror(Vector3d c, Vector3d n)
        {
            planeCenter = c;
            planeNormal = n;
        }
    }

    /// <summary>
    /// The proxy counterpart of CurveRotationalSymmetry; members stays null until set by the
    /// constructor.
    /// </summary>
    public class ProxyRotationalSymmetry
    {
        public Vector3d rotCenter, rotAxis;
        public List<Proxy> members = null;
        public double rotAngle = 0;

        public ProxyRotationalSymmetry() { }

        public ProxyRotationalSymmetry(List<Proxy> membrs)
        {
            members = membrs;
        }

        public void SetRotInfos(Vector3d c, Vector3d axis, double angle)
        {
            rotCenter = c;
            rotAxis = axis;
            rotAngle = angle;
        }
    }

    /// <summary>
    /// A sampled curve holding points and matching derivatives at the same indices, plus a depth
    /// value.
    /// </summary>
    public class UserCurve
    {
        
            public List <Vector3d> samplePoints = null;
            public List <Vector3d> pointsDerivatives = null;
            public int numofPoints = 0;
            public double depth = 0.0;

            /// <summary>
            /// Stores the given lists themselves and takes the point count from samples.
            /// </summary>
            public UserCurve(List<Vector3d> samples, List<Vector3d> derivs)
            {
                samplePoints = samples;
                pointsDerivatives = derivs;
                numofPoints = samples.Count;

            }

            /// <summary>
            /// Copies both arrays into new lists; derivs must be at least as long as samples.
            /// </summary>
            public UserCurve(Vector3d[] samples, Vector3d[] derivs)
            {
                numofPoints = samples.Length;
                this.samplePoints = new List<Vector3d>();
                this.pointsDerivatives = new List<Vector3d>();
                for (int i = 0; i < numofPoints;i++ )
                {
                    this.samplePoints.Add(samples[i]);
                    this.pointsDerivatives.Add(derivs[i]);
                }
            }

    }
}
