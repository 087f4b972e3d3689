/*
 * Fits the bounding boxes of a shape graph's mesh components by nonlinear least squares, using
 * ALGLIB's Levenberg–Marquardt solver (minlm). One of the two Init overloads must run before
 * LMOptimize. Init packs each box's centre and extent into a flat parameter vector, six numbers
 * per box, and records pinned nodes, ground-contact nodes and contact edges in fields. The
 * callbacks function (and jacobi, when an analytic Jacobian is wanted) read that shared state to
 * build weighted residual rows. The rows pull each box toward its start, pinned centres toward
 * given positions, ground boxes to a fixed height, and edge points on both boxes into contact.
 * LMOptimize then runs the solver and replaces every box with one built from the solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;

namespace ShapeGraph
{
    public class BoundbingBoxOptimizer
    {
        /// <summary>
        /// Number of residual rows given to minlm. Init recomputes it, and it has to match the rows
        /// the callbacks actually write.
        /// </summary>
        private int multivariate = 1;
        /// <summary>
        /// Stride of the parameter vector: box k owns x[6k] to x[6k+5], with the centre first and
        /// then the extent. Several loops also use a literal 6, so the two must stay equal.
        /// </summary>
        private int nParaPerUnit = 6; // {Px, Py, Pz, Si, Hi, Sj}
        private double scaleWeight = 10;
        /// <summary>
        /// Weight on the middle extent component. A 0.1 change there gives a residual of 10
        /// (squared 100), against 1 (squared 1) for the same change in another extent, so the
        /// solver resists height changes most.
        /// </summary>
        private double heightWeight = 100;
        /// <summary>
        /// Pinned-centre weight, the largest here. A 0.01 miss yields a residual of 100, which
        /// outweighs a full unit of centre drift in the anchor rows.
        /// </summary>
        private double constWeight = 10000;
        private double groundWeight = 1000;
        private double symmWeight = 10;
        private double contactWeight = 10;

        /// <summary>
        /// Start vector for the solve and anchor for the first residual block. LMOptimize clones
        /// it, so it keeps the pre-solve values.
        /// </summary>
        private double[] initialx = null;
        private List<MeshComponent> meshcomponents = null;
        /// <summary>
        /// Order here defines the parameter layout. meshcomponents is filled in the same order, so
        /// LMOptimize can write results back by one shared index.
        /// </summary>
        private List<PolyProxy> boxes = null;
        private List<PolyProxy> symmBoxes = null;
        private List<ModelGraphEdge> edges = null;
        /// <summary>
        /// Box indices of pinned nodes, paired by position with constPos: the i-th pinned node
        /// targets constPos[i].
        /// </summary>
        private List<int> constNodes = null;
        private List<Vector3d> constPos = null;
        /// <summary>
        /// Box indices whose centre y is pulled toward miny.
        /// </summary>
        private List<int> groundNodes = null;

        /// <summary>
        /// Target height for ground rows, 0 in this class.
        /// </summary>
        double miny = 0;

        /// <summary>
        /// Builds the parameter state from a subgraph's node set, using its ingoing edges as
        /// contacts. No ground rows are made. nodes and pos must have equal length and matching
        /// order, because function pairs constNodes[i] with pos[i] and multivariate counts pos.
        /// </summary>
        public void Init(Subgraph sg, List<ModelGraphNode> nodes, List<Vector3d> pos)
        {
            edges = sg.ingoingEdges;
            constPos = pos;

            meshcomponents = new List<MeshComponent>();
            boxes = new List<PolyProxy>();
            symmBoxes = new List<PolyProxy>();
            groundNodes = new List<int>();
            List<double> paras = new List<double>();
            foreach (var node in sg.nodeSets)
            {
                var n = node; var m = n.meshComponent;
                // Nodes without a box get no parameters and are skipped, so box indices need not
                // equal node indices.
                if (m.boundingBox != null)
                {
                    meshcomponents.Add(m);
                    boxes.Add(m.boundingBox);
                    // Centre goes first and extent second, matching the six-per-box layout that
                    // the callbacks index into.
                    paras.AddRange(m.boundingBox.center.pos.ToArray());
                    // The extent is the vector between two corners of the box. It overwrites the
                    // box's scale field, which the edge rows later read to normalise contact
                    // points, so this must happen before any solve.
                    m.boundingBox.scale = m.boundingBox.points3[6].pos - m.boundingBox.points3[0].pos;
                    paras.AddRange(m.boundingBox.scale.ToArray());
                }
            }
            // A pinned node is found by its box, as the edges are, since only nodes with a box
            // get parameters.
            constNodes = new List<int>();
            foreach (var node in nodes)
            {
                var n = node; int i = boxes.IndexOf(n.meshComponent.boundingBox);
                constNodes.Add(i);
            }

            // Residual count, which minlm requires to match exactly the number of rows written by
            // function: 6 per box, 3 per fixed node, 3 per edge, and, in the graph overload, 1 per
            // ground node (this overload has none). Symmetric pairs add 7 rows each but are not
            // counted; this overload sets symmBoxes empty, so it adds none.
            multivariate = boxes.Count * nParaPerUnit + sg.ingoingEdges.Count * 3 + constPos.Count * 3;
            // Two boxes give a 12-element initialx: centre and extent of box 0, then of box 1.
            initialx = paras.ToArray();            
        }

        /// <summary>
        /// Same packing over every graph node, with all graph edges as contacts. This overload also
        /// records ground-contact nodes.
        /// </summary>
        public void Init(ModelGraph g, List<ModelGraphNode> nodes, List<Vector3d> pos)
        {
            edges = g.graphEdges;
            constPos = pos;

            meshcomponents = new List<MeshComponent>();
            boxes = new List<PolyProxy>();
            List<double> paras = new List<double>();
            groundNodes = new List<int>();
            for (int i = 0; i < g.graphNodes.Count; i++)
            {
                var n = g.graphNodes[i]; var m = n.meshComponent;
                if (m.boundingBox != null)
                {
                    meshcomponents.Add(m);
                    boxes.Add(m.boundingBox);
                    paras.AddRange(m.boundingBox.center.pos.ToArray());
                    m.boundingBox.scale = m.boundingBox.points3[6].pos - m.boundingBox.points3[0].pos;
                    paras.AddRange(m.boundingBox.scale.ToArray());
                }
                // boxes.Count - 1 is the index of the box just added. The box check stops a
                // box-less ground node from taking the previous box's index.
                if (n.isgroundcontact && m.boundingBox != null)
                    groundNodes.Add(boxes.Count - 1);
            }
            constNodes = new List<int>();
            foreach (var node in nodes)
            {
                var n = node; int i = boxes.IndexOf(n.meshComponent.boundingBox);
                constNodes.Add(i);
            }
            symmBoxes = new List<PolyProxy>();
            // Ground rows are counted here because groundNodes is filled only in this overload; the
            // other overload leaves it empty.
            multivariate = boxes.Count * nParaPerUnit + g.graphEdges.Count * 3 + constPos.Count * 3 + groundNodes.Count;
            initialx = paras.ToArray();
        }

        /// <summary>
        /// Fills funcs block by block, with count carrying the next free row: anchor rows, pinned
        /// rows, ground rows, symmetry rows, then edge rows. Example with the subgraph overload, 2
        /// boxes, 1 pinned node and 1 edge: rows 0–11 are anchors, 12–14 the pin, 15–17 the edge,
        /// for 18 rows, which equals 2*6+3+3.
        /// </summary>
        void function(double[] x, double[] funcs, object obj)
        {
            int count = 0;
            // Stepping by 6 leaves count equal to initialx.Length, the first row after the anchor
            // block.
            for (count = 0; count < initialx.Length; count+=6)
            {
                funcs[count] = x[count] - initialx[count];
                funcs[count + 1] = x[count + 1] - initialx[count + 1];
                funcs[count + 2] = x[count + 2] - initialx[count + 2];
                // Extent components carry scaleWeight and the middle one heightWeight, so a box's
                // size is held harder than its position, which has weight 1.
                funcs[count + 3] = scaleWeight * (x[count + 3] - initialx[count + 3]);
                funcs[count + 4] = heightWeight * (x[count + 4] - initialx[count + 4]);
                funcs[count + 5] = scaleWeight * (x[count + 5] - initialx[count + 5]);
            }
            // Pinned rows constrain only the centre; a pinned box's extent is still free apart
            // from its anchor rows.
            for (int i = 0; i < constNodes.Count; i++)
            {
                // constNodes[i] is the pinned node's box's position in boxes.
                int index = constNodes[i] * 6;
                funcs[count] = constWeight * (x[index] - constPos[i][0]);
                funcs[count + 1] = constWeight * (x[index + 1] - constPos[i][1]);
                funcs[count + 2] = constWeight * (x[index + 2] - constPos[i][2]);
                count += 3;
            }
            for (int i = 0; i < groundNodes.Count; i++)
            {
                int index = groundNodes[i] * nParaPerUnit;
                // Only the centre's y (offset 1) is constrained, toward miny; x, z and extent are
                // untouched by this row.
                funcs[count] = groundWeight * (x[index + 1] - miny);
                count += 1;
            }
            // Each pair at i and i+1 adds seven rows. dir and the midpoint come from the boxes'
            // stored centres, not from x, so they stay fixed during the solve. Row 1 keeps the
            // projection of the pair's midpoint on dir. Rows 2–4 are the negated components of (c1
            // − c2) × dir, which are zero when the centres' difference stays parallel to dir. Rows
            // 5–7 make the two extents equal.
            for (int i = 0; i < symmBoxes.Count; i += 2)
            {
                PolyProxy box1 = symmBoxes[i], box2 = symmBoxes[i + 1];
                int index1 = boxes.IndexOf(box1) * 6, index2 = boxes.IndexOf(box2) * 6;
                Vector3d center = (box1.center.pos + box2.center.pos) / 2;
                Vector3d dir = (box1.center.pos - box2.center.pos).Normalize();
                funcs[count] = symmWeight * (dir.Dot(new Vector3d(x, index1) + new Vector3d(x, index2)) - 2 * dir.Dot(center));
                count += 1;
                funcs[count] = symmWeight * ((x[index1] - x[index2]) * dir.z - (x[index1 + 2] - x[index2 + 2]) * dir.x);
                count += 1;
                funcs[count] = symmWeight * ((x[index1 + 1] - x[index2 + 1]) * dir.x - (x[index1] - x[index2]) * dir.y);
                count += 1;
                funcs[count] = symmWeight * ((x[index1 + 2] - x[index2 + 2]) * dir.y - (x[index1 + 1] - x[index2 + 1]) * dir.z);
                count += 1;
                funcs[count] = symmWeight * (x[index1 + 3] - x[index2 + 3]);
                count += 1;
                funcs[count] = symmWeight * (x[index1 + 4] - x[index2 + 4]);
                count += 1;
                funcs[count] = symmWeight * (x[index1 + 5] - x[index2 + 5]);
                count += 1;
            }
            foreach (var edge in edges)
            {
                // Each edge adds three rows, one per world axis. A row is zero when the edge
                // point, carried along by each box's centre, axes and extent, lands in the same
                // place on both boxes.
                PolyProxy box1 = edge.conntectingNodes[0].meshComponent.boundingBox;
                PolyProxy box2 = edge.conntectingNodes[1].meshComponent.boundingBox;
                Vector3d projectedPoint1 = box1.frame.GetPointLocalCoord(edge.pos);//get edge's local position on box1
                Vector3d projectedPoint2 = box2.frame.GetPointLocalCoord(edge.pos);
                Vector3d para1 = box1.scale;
                Vector3d para2 = box2.scale;
                // Dividing by the start extent turns the local coordinate into a fraction, so the
                // offset scales with the extent parameter. Example: local x 0.5 with extent 2
                // gives 0.25; if the solver grows the extent to 4, the offset becomes 1.0 along
                // the frame's x axis.
                projectedPoint1.x /= para1.x; projectedPoint1.y /= para1.y; projectedPoint1.z /= para1.z;
                projectedPoint2.x /= para2.x; projectedPoint2.y /= para2.y; projectedPoint2.z /= para2.z;
                var index1 = boxes.IndexOf(box1) * nParaPerUnit;
                var index2 = boxes.IndexOf(box2) * nParaPerUnit;
                // World x of (c1 + Σ u1k·axis1k·e1k) − (c2 + Σ u2k·axis2k·e2k), where u is the
                // fraction above, axis the frame axis and e the extent parameter.
                funcs[count] = contactWeight * (
                    x[index1] - x[index2] + projectedPoint1.x * box1.frame.x.x * x[index1 + 3] - projectedPoint2.x * box2.frame.x.x * x[index2 + 3]
                + projectedPoint1.y * box1.frame.y.x * x[index1 + 4] - projectedPoint2.y * box2.frame.y.x * x[index2 + 4]
                + projectedPoint1.z * box1.frame.z.x * x[index1 + 5] - projectedPoint2.z * box2.frame.z.x * x[index2 + 5]);
                count++;
                funcs[count] = contactWeight * (
                    x[index1+1] - x[index2+1] + projectedPoint1.x * box1.frame.x.y * x[index1+3] - projectedPoint2.x * box2.frame.x.y * x[index2+3]
                     + projectedPoint1.y * box1.frame.y.y * x[index1 + 4] - projectedPoint2.y * box2.frame.y.y * x[index2 + 4]
                      + projectedPoint1.z * box1.frame.z.y * x[index1 + 5] - projectedPoint2.z * box2.frame.z.y * x[index2 + 5]);
                count++;
                funcs[count] = contactWeight * (
                    x[index1+2] - x[index2+2] + projectedPoint1.x * box1.frame.x.z * x[index1+3] - projectedPoint2.x * box2.frame.x.z * x[index2+3]
                     + projectedPoint1.y * box1.frame.y.z * x[index1 + 4] - projectedPoint2.y * box2.frame.y.z * x[index2 + 4]
                      + projectedPoint1.z * box1.frame.z.z * x[index1 + 5] - projectedPoint2.z * box2.frame.z.z * x[index2 + 5]);
                count++;
            }
        }

        /// <summary>
        /// Writes the same residuals as function plus their partial derivatives. Every row is
        /// linear in x, because dir, frames and normalised points come from box data that stays
        /// fixed during the solve. Each Jacobian entry is therefore a constant coefficient taken
        /// straight from its row.
        /// </summary>
        void jacobi(double[] x, double[] funcs, double[,] jac, object obj)
        {
            int count = 0;
            // The diagonal block takes the same weights as function: 1 for the centre, scaleWeight
            // for the extents and heightWeight for the middle extent.
            for (count = 0; count < initialx.Length; count++)
            {
                // Offsets 0–2 get weight 1, offset 3 gets 10, offset 4 gets 100 and offset 5 gets
                // 10. Example: count 10 is offset 4 of box 1, so w = heightWeight.
                double w = (count % nParaPerUnit == 4) ? heightWeight : (count % nParaPerUnit >= 3 ? scaleWeight : 1);
                funcs[count] = w * (x[count] - initialx[count]);
                jac[count, count] = w;
            }
            for (int i = 0; i < constNodes.Count; i++)
            {
                int index = constNodes[i] * 6;
                funcs[count] = constWeight * (x[index] - constPos[i][0]);
                funcs[count + 1] = constWeight * (x[index + 1] - constPos[i][1]);
                funcs[count + 2] = constWeight * (x[index + 2] - constPos[i][2]);
                // Each pinned row depends on one centre component only, so its derivative is just
                // constWeight.
                jac[count, index] = constWeight;
                jac[count + 1, index + 1] = constWeight;
                jac[count + 2, index + 2] = constWeight;
                count += 3;
            }
            for (int i = 0; i < groundNodes.Count; i++)
            {
                int index = groundNodes[i] * nParaPerUnit;
                funcs[count] = groundWeight * (x[index + 1] - miny);
                jac[count, index + 1] = groundWeight;
                count += 1;
            }
            for (int i = 0; i < symmBoxes.Count; i += 2)
            {
                PolyProxy box1 = symmBoxes[i], box2 = symmBoxes[i + 1];
                int index1 = boxes.IndexOf(box1) * 6, index2 = boxes.IndexOf(box2) * 6;
                Vector3d center = (box1.center.pos + box2.center.pos) / 2;
                Vector3d dir = (box1.center.pos - box2.center.pos).Normalize();
                funcs[count] = symmWeight * (dir.Dot(new Vector3d(x, index1) + new Vector3d(x, index2)) - 2 * dir.Dot(center));
                // dir·(c1 + c2) differentiates to dir for both centres, so the two boxes get
                // identical coefficients.
                jac[count, index1] = symmWeight * dir.x;
                jac[count, index1 + 1] = symmWeight * dir.y;
                jac[count, index1 + 2] = symmWeight * dir.z;
                jac[count, index2] = symmWeight * dir.x;
                jac[count, index2 + 1] = symmWeight * dir.y;
                jac[count, index2 + 2] = symmWeight * dir.z;
                count += 1;
                funcs[count] = symmWeight * ((x[index1] - x[index2]) * dir.z - (x[index1 + 2] - x[index2 + 2]) * dir.x);
                // Each cross-product row uses two components of the centre difference. The
                // derivative is ±dir for c1 and the opposite sign for c2.
                jac[count, index1] = symmWeight * dir.z;
                jac[count, index2] = -symmWeight * dir.z;
                jac[count, index1 + 2] = -symmWeight * dir.x;
                jac[count, index2 + 2] = symmWeight * dir.x;
                count += 1;
                funcs[count] = symmWeight * ((x[index1 + 1] - x[index2 + 1]) * dir.x - (x[index1] - x[index2]) * dir.y);
                jac[count, index1 + 1] = symmWeight * dir.x;
                jac[count, index2 + 1] = -symmWeight * dir.x;
                jac[count, index1] = -symmWeight * dir.y;
                jac[count, index2] = symmWeight * dir.y;
                count += 1;
                funcs[count] = symmWeight * ((x[index1 + 2] - x[index2 + 2]) * dir.y - (x[index1 + 1] - x[index2 + 1]) * dir.z);
                jac[count, index1 + 2] = symmWeight * dir.y;
                jac[count, index2 + 2] = -symmWeight * dir.y;
                jac[count, index1 + 1] = -symmWeight * dir.z;
                jac[count, index2 + 1] = symmWeight * dir.z;
                count += 1;
                funcs[count] = symmWeight * (x[index1 + 3] - x[index2 + 3]);
                jac[count, index1 + 3] = symmWeight;
                jac[count, index2 + 3] = -symmWeight;
                count += 1;
                funcs[count] = symmWeight * (x[index1 + 4] - x[index2 + 4]);
                jac[count, index1 + 4] = symmWeight;
                jac[count, index2 + 4] = -symmWeight;
                count += 1;
                funcs[count] = symmWeight * (x[index1 + 5] - x[index2 + 5]);
                jac[count, index1 + 5] = symmWeight;
                jac[count, index2 + 5] = -symmWeight;
                count += 1;
            }
            foreach (var edge in edges)
            {
                PolyProxy box1 = edge.conntectingNodes[0].meshComponent.boundingBox;
                PolyProxy box2 = edge.conntectingNodes[1].meshComponent.boundingBox;
                Vector3d projectedPoint1 = box1.frame.GetPointLocalCoord(edge.pos);//get edge's local position on box1
                Vector3d projectedPoint2 = box2.frame.GetPointLocalCoord(edge.pos);
                Vector3d para1 = box1.scale;
                Vector3d para2 = box2.scale;
                projectedPoint1.x /= para1.x; projectedPoint1.y /= para1.y; projectedPoint1.z /= para1.z;
                projectedPoint2.x /= para2.x; projectedPoint2.y /= para2.y; projectedPoint2.z /= para2.z;
                var index1 = boxes.IndexOf(box1) * nParaPerUnit;
                var index2 = boxes.IndexOf(box2) * nParaPerUnit;
                funcs[count] = contactWeight * (
                    x[index1] - x[index2] + projectedPoint1.x * box1.frame.x.x * x[index1 + 3] - projectedPoint2.x * box2.frame.x.x * x[index2 + 3]
                + projectedPoint1.y * box1.frame.y.x * x[index1 + 4] - projectedPoint2.y * box2.frame.y.x * x[index2 + 4]
                + projectedPoint1.z * box1.frame.z.x * x[index1 + 5] - projectedPoint2.z * box2.frame.z.x * x[index2 + 5]);
                // Derivatives of the edge row: ±contactWeight on the centres, and fraction times
                // axis component on each extent parameter.
                jac[count, index1] = contactWeight;
                jac[count, index2] = -contactWeight;
                jac[count, index1 + 3] = contactWeight * projectedPoint1.x * box1.frame.x.x;
                jac[count, index2 + 3] = -contactWeight * projectedPoint2.x * box2.frame.x.x;
                jac[count, index1 + 4] = contactWeight * projectedPoint1.y * box1.frame.y.x;
                jac[count, index2 + 4] = -contactWeight * projectedPoint2.y * box2.frame.y.x;
                jac[count, index1 + 5] = contactWeight * projectedPoint1.z * box1.frame.z.x;
                jac[count, index2 + 5] = -contactWeight * projectedPoint2.z * box2.frame.z.x;
                count++;
                funcs[count] = contactWeight * (
                    x[index1 + 1] - x[index2 + 1] + projectedPoint1.x * box1.frame.x.y * x[index1 + 3] - projectedPoint2.x * box2.frame.x.y * x[index2 + 3]
                     + projectedPoint1.y * box1.frame.y.y * x[index1 + 4] - projectedPoint2.y * box2.frame.y.y * x[index2 + 4]
                      + projectedPoint1.z * box1.frame.z.y * x[index1 + 5] - projectedPoint2.z * box2.frame.z.y * x[index2 + 5]);
                jac[count, index1 + 1] = contactWeight;
                jac[count, index2 + 1] = -contactWeight;
                jac[count, index1 + 3] = contactWeight * projectedPoint1.x * box1.frame.x.y;
                jac[count, index2 + 3] = -contactWeight * projectedPoint2.x * box2.frame.x.y;
                jac[count, index1 + 4] = contactWeight * projectedPoint1.y * box1.frame.y.y;
                jac[count, index2 + 4] = -contactWeight * projectedPoint2.y * box2.frame.y.y;
                jac[count, index1 + 5] = contactWeight * projectedPoint1.z * box1.frame.z.y;
                jac[count, index2 + 5] = -contactWeight * projectedPoint2.z * box2.frame.z.y;
                count++;
                funcs[count] = contactWeight * (
                    x[index1 + 2] - x[index2 + 2] + projectedPoint1.x * box1.frame.x.z * x[index1 + 3] - projectedPoint2.x * box2.frame.x.z * x[index2 + 3]
                     + projectedPoint1.y * box1.frame.y.z * x[index1 + 4] - projectedPoint2.y * box2.frame.y.z * x[index2 + 4]
                      + projectedPoint1.z * box1.frame.z.z * x[index1 + 5] - projectedPoint2.z * box2.frame.z.z * x[index2 + 5]);
                jac[count, index1 + 2] = contactWeight;
                jac[count, index2 + 2] = -contactWeight;
                jac[count, index1 + 3] = contactWeight * projectedPoint1.x * box1.frame.x.z;
                jac[count, index2 + 3] = -contactWeight * projectedPoint2.x * box2.frame.x.z;
                jac[count, index1 + 4] = contactWeight * projectedPoint1.y * box1.frame.y.z;
                jac[count, index2 + 4] = -contactWeight * projectedPoint2.y * box2.frame.y.z;
                jac[count, index1 + 5] = contactWeight * projectedPoint1.z * box1.frame.z.z;
                jac[count, index2 + 5] = -contactWeight * projectedPoint2.z * box2.frame.z.z;
                count++;
            }
        }

        /// <summary>
        /// Runs Levenberg–Marquardt from initialx and returns the solved parameter vector.
        /// useJacobi picks the analytic Jacobian over numerical differentiation. Init must have
        /// been called first.
        /// </summary>
        public double[] LMOptimize(bool useJacobi)
        {
            // The solver gets a copy, leaving initialx intact for the anchor rows.
            double[] x = initialx.Clone() as double[];
            double epsx = 0;
            double epsf = 0;
            // The solve stops when the scaled gradient norm drops below 1e-10 or after 10000
            // iterations. The zero epsf and epsx switch those two tests off.
            double epsg = 0.0000000001;
            int maxits = 10000;
            alglib.minlmstate state;
            alglib.minlmreport rep;
            if (!useJacobi)
            {
                // Without a Jacobian, minlm differentiates function numerically with step 0.0001.
                alglib.minlmcreatev(multivariate, x, 0.0001, out state);
                alglib.minlmsetcond(state, epsg, epsf, epsx, maxits);
                alglib.minlmoptimize(state, this.function, null, null);
                alglib.minlmresults(state, out x, out rep);
            }
            else
            {
                // In this mode function gives values only, and jacobi gives values and the
                // Jacobian together.
                alglib.minlmcreatevj(multivariate, x, out state);
                alglib.minlmsetcond(state, epsg, epsf, epsx, maxits);
                alglib.minlmoptimize(state, this.function, jacobi, null, null);
                alglib.minlmresults(state, out x, out rep);
            }

            // i walks the solution six numbers at a time while j walks boxes, which works because
            // boxes were packed in that same order.
            for (int i = 0, j = 0; i < x.Length; i += nParaPerUnit)
            {
                PolyProxy box1 = boxes[j];
                // New box from the solved centre (x[i..i+2]) and extent (x[i+3..i+5]), keeping the
                // old frame axes so the orientation does not change. The old index is copied
                // across.
                PolyProxy box = new PolyProxy(new Vector3d(x, i), new Vector3d(x, i + 3), box1.frame.x, box1.frame.y, box1.frame.z);
                box.index = boxes[j].index;
                // Both the list and the mesh component now hold the new box, so later reads of
                // either see the solved shape.
                boxes[j] = box;
                meshcomponents[j].boundingBox = box;
                j++;
            }
            // Returns the flat solution in the same six-per-box layout as initialx.
            return x;
        }
    }
}
