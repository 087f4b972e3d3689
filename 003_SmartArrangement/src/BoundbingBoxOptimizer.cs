/*
 * Adjusts the centers and per-axis scales of component proxy boxes with ALGLIB's
 * Levenberg-Marquardt least-squares solver. Init must run first. It keeps every component that has
 * a proxy, together with that proxy, in two parallel lists. It packs each box's center and then
 * its scale into six consecutive entries of initialx, and it sizes the residual vector. LMOptimize
 * starts from a copy of initialx and lets ALGLIB call function, or jacobi when analytic
 * derivatives are requested. Both callbacks write the same residual rows in the same order:
 * deviation from the start, then symmetric pairs, then contacts. The solution is written back as
 * new proxies that keep the old frame axes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;

namespace SmartArrangement
{
    public class BoundbingBoxOptimizer
    {
        /// <summary>
        /// Number of residual rows ALGLIB is told to expect. Init recomputes it, and it must equal
        /// the number of rows that function and jacobi write.
        /// </summary>
        private int multivariate = 1;
        /// <summary>
        /// Parameters per box: the center x, y, z at offsets 0 to 2, then the scale along the
        /// frame's x, y, z axes at offsets 3 to 5.
        /// </summary>
        private int nParaPerUnit = 6;
        /// <summary>
        /// Makes a scale change weigh 100 times a center shift of the same size in its residual,
        /// which is 10000 times in the squared sum.
        /// </summary>
        private double scaleWeight = 100;
        private double ergonomicWeight = 1000;
        /// <summary>
        /// symmWeight and contactWeight multiply every symmetry and contact residual row by 10.
        /// </summary>
        private double symmWeight = 10;
        private double contactWeight = 10;

        /// <summary>
        /// Starting point and the anchor that the first residual rows measure against. LMOptimize
        /// clones it, so it stays as Init left it.
        /// </summary>
        private double[] initialx = null;//store the original{p1,p2,p3,d1,d2,d3}

        private List<MeshComponent> meshcomponents = null;

        private List<PolyProxy> boxes = null;
        /// <summary>
        /// Consecutive entries form the pairs (0,1), (2,3) and so on. Each entry must also be in
        /// boxes, because its index there gives the parameter offset.
        /// </summary>
        private List<PolyProxy> symmBoxes = new List<PolyProxy>();
        private List<Contact> contacts = null;

        public void Init(ModelGraph g)
        {
            this.contacts = g.contacts;

            this.meshcomponents = new List<MeshComponent>();
            this.boxes = new List<PolyProxy>();
            List<double> x0 = new List<double>();
            // Components without a proxy are skipped, so box k belongs to meshcomponents[k] and
            // its parameters start at 6k.
            foreach (MeshComponent c in g.meshComponents)
            {
                if (c.proxy != null)
                {
                    this.meshcomponents.Add(c);
                    this.boxes.Add(c.proxy);
                    x0.AddRange(c.proxy.center.pos.ToArray());
                    x0.AddRange(c.proxy.scale.ToArray());
                }
            }

            // Example: 3 boxes, 2 contacts and no symmetric pairs give 18 + 6 + 0 = 24 residual
            // rows. Every contact in the graph adds three rows.
            multivariate = boxes.Count * nParaPerUnit + g.contacts.Count * 3 + symmBoxes.Count / 2 * 7;
            this.initialx = x0.ToArray();

        }

        /// <summary>
        /// Residual callback for ALGLIB's value-only mode. It fills funcs from the candidate x and
        /// never reads obj. It writes 6 rows per box, 7 per symmetric pair and 3 per contact, in
        /// that order.
        /// </summary>
        private void function(double[] x, double[] funcs, object obj)
        {
            int i = 0;

            // i is declared outside the loop, so it ends equal to initialx.Length, which is the
            // first symmetry row; the later sections keep advancing it.
            for (i = 0; i < this.initialx.Length; i += nParaPerUnit)
            {
                funcs[i] = x[i] - initialx[i];
                funcs[i + 1] = x[i + 1] - initialx[i + 1];
                funcs[i + 2] = x[i + 2] - initialx[i + 2];
                funcs[i + 3] = scaleWeight * (x[i + 3] - initialx[i + 3]);
                funcs[i + 4] = scaleWeight * (x[i + 4] - initialx[i + 4]);
                funcs[i + 5] = scaleWeight * (x[i + 5] - initialx[i + 5]);
            }

            //for symmetry 
            for (int j = 0; j < this.symmBoxes.Count; j += 2)
            {
                PolyProxy box1 = this.symmBoxes[j];
                PolyProxy box2 = this.symmBoxes[j + 1];

                // Offsets come from the box's position in boxes, at six parameters per box.
                int offset1 = boxes.IndexOf(box1) * nParaPerUnit;
                int offset2 = boxes.IndexOf(box2) * nParaPerUnit;

                //symmetric plane E
                Vector3d Oe = (box1.center.pos + box2.center.pos) / 2;
                Vector3d Ne = (box1.center.pos - box2.center.pos).Normalize();

                // Row 1 is zero when the midpoint of the two candidate centers lies on the plane
                // through Oe with normal Ne. Oe and Ne come from the proxies' stored centers, not
                // from x, so they stay fixed during a solve. Example: stored centers (2,0,0) and
                // (0,0,0) give Oe (1,0,0) and Ne (1,0,0), and the row becomes 10 * (x1 + x2 - 2)
                // on the two x coordinates.
                funcs[i] = symmWeight * (Ne.Dot(new Vector3d(x, offset1) + new Vector3d(x, offset2)) - 2 * Ne.Dot(Oe));
                i++;
                // Rows 2 to 4 are the negated components of (c1 - c2) x Ne, taken in y, z, x
                // order. They vanish when the candidate centers differ only along Ne.
                funcs[i] = symmWeight * ((x[offset1] - x[offset2]) * Ne.z - (x[offset1 + 2] - x[offset2 + 2]) * Ne.x);
                i++;
                funcs[i] = symmWeight * ((x[offset1 + 1] - x[offset2 + 1]) * Ne.x - (x[offset1] - x[offset2]) * Ne.y);
                i++;
                funcs[i] = symmWeight * ((x[offset1 + 2] - x[offset2 + 2]) * Ne.y - (x[offset1 + 1] - x[offset2 + 1]) * Ne.z);
                i++;

                //supporting to obtain a symmetric transformation
                funcs[i] = symmWeight * (x[offset1 + 3] - x[offset2 + 3]);
                i++;
                funcs[i] = symmWeight * (x[offset1 + 4] - x[offset2 + 4]);
                i++;
                funcs[i] = symmWeight * (x[offset1 + 5] - x[offset2 + 5]);
                i++;
            }

            //for contact constraints
            foreach (Contact c in contacts)
            {
                // The proxies read from the contact must be the same objects held in boxes, so
                // that IndexOf finds their offsets.
                PolyProxy box1 = c.conntectingComponents[0].proxy;
                PolyProxy box2 = c.conntectingComponents[1].proxy;
                // x1 and x2 hold the contact point in each box's frame, divided per axis by that
                // box's stored scale. Multiplying by a candidate scale then places the point
                // relative to the candidate center. A zero scale component makes the division
                // infinite or NaN.
                Vector3d x1 = box1.frame.GetPointLocalCoord(c.pos);
                Vector3d x2 = box2.frame.GetPointLocalCoord(c.pos);
                Vector3d s1 = box1.scale;
                Vector3d s2 = box2.scale;
                x1.x /= s1.x;
                x1.y /= s1.y;
                x1.z /= s1.z;
                x2.x /= s2.x;
                x2.y /= s2.y;
                x2.z /= s2.z;

                int offset1 = boxes.IndexOf(box1) * nParaPerUnit;
                int offset2 = boxes.IndexOf(box2) * nParaPerUnit;
                // Each of the three rows is one world axis of this difference: box1's candidate
                // center plus its frame axes times x1 times box1's candidate scales, minus the
                // same terms for box2. The row is zero when both boxes carry the contact point to
                // the same spot, and it is linear in x.
                funcs[i] = contactWeight * (x[offset1] - x[offset2] + x1.x * box1.frame.x.x * x[offset1 + 3] - x2.x * box2.frame.x.x * x[offset2 + 3] + x1.y * box1.frame.y.x * x[offset1 + 4] - x2.y * box2.frame.y.x * x[offset2 + 4] + x1.z * box1.frame.z.x * x[offset1 + 5] - x2.z * box2.frame.z.x * x[offset2 + 5]);
                i++;

                funcs[i] = contactWeight * (x[offset1 + 1] - x[offset2 + 1] + x1.x * box1.frame.x.y * x[offset1 + 3] - x2.x * box2.frame.x.y * x[offset2 + 3] + x1.y * box1.frame.y.y * x[offset1 + 4] - x2.y * box2.frame.y.y * x[offset2 + 4] + x1.z * box1.frame.z.y * x[offset1 + 5] - x2.z * box2.frame.z.y * x[offset2 + 5]);
                i++;

                funcs[i] = contactWeight * (x[offset1 + 2] - x[offset2 + 2] + x1.x * box1.frame.x.z * x[offset1 + 3] - x2.x * box2.frame.x.z * x[offset2 + 3] + x1.y * box1.frame.y.z * x[offset1 + 4] - x2.y * box2.frame.y.z * x[offset2 + 4] + x1.z * box1.frame.z.z * x[offset1 + 5] - x2.z * box2.frame.z.z * x[offset2 + 5]);
                i++;

            }
        }

        /// <summary>
        /// Callback for ALGLIB's analytic mode. It writes the same rows as function into funcs and
        /// their partial derivatives into jac, row by row in the same order. Only entries that can
        /// be nonzero are assigned; every other jac entry is left as passed in.
        /// </summary>
        private void jacobi(double[] x, double[] funcs, double[,] jac, object obj)
        {
            int i = 0;


            for (i = 0; i < this.initialx.Length; i++)
            {
                // Offsets 3 to 5 within each block of six are scales, so they get scaleWeight. Row
                // i depends only on x[i], which makes this block of jac diagonal.
                double w = (i % nParaPerUnit >= 3) ? scaleWeight : 1;
                funcs[i] = w * (x[i] - initialx[i]);
                jac[i, i] = w;
            }

            //for symmetry 
            for (int j = 0; j < this.symmBoxes.Count; j += 2)
            {
                PolyProxy box1 = this.symmBoxes[j];
                PolyProxy box2 = this.symmBoxes[j + 1];

                int offset1 = boxes.IndexOf(box1) * nParaPerUnit;
                int offset2 = boxes.IndexOf(box2) * nParaPerUnit;

                //symmetric plane E
                Vector3d Oe = (box1.center.pos + box2.center.pos) / 2;
                Vector3d Ne = (box1.center.pos - box2.center.pos).Normalize();

                // Ne and Oe are fixed here, so this row's derivative is symmWeight times Ne on the
                // center coordinates of both boxes.
                funcs[i] = symmWeight*(Ne.Dot(new Vector3d(x, offset1) + new Vector3d(x, offset2)) - 2 * Ne.Dot(Oe));
                jac[i, offset1] = symmWeight * Ne.x;
                jac[i, offset1 + 1] = symmWeight * Ne.y;
                jac[i, offset1 + 2] = symmWeight * Ne.z;
                jac[i, offset2] = symmWeight * Ne.x;
                jac[i, offset2 + 1] = symmWeight * Ne.y;
                jac[i, offset2 + 2] = symmWeight * Ne.z;
                i++;

                funcs[i] = symmWeight * ((x[offset1] - x[offset2]) * Ne.z - (x[offset1 + 2] - x[offset2 + 2]) * Ne.x);
                // Row 2 has derivatives +Nz and -Nz on the two boxes' x coordinates and -Nx and
                // +Nx on their z coordinates, each times symmWeight.
                jac[i, offset1] = symmWeight * Ne.z;
                jac[i, offset2] = -symmWeight * Ne.z;
                jac[i, offset1 + 2] = -symmWeight * Ne.x;
                jac[i, offset2 + 2] = symmWeight * Ne.x;
                i++;

                funcs[i] = symmWeight * ((x[offset1 + 1] - x[offset2 + 1]) * Ne.x - (x[offset1] - x[offset2]) * Ne.y);
                jac[i, offset1 + 1] = symmWeight * Ne.x;
                jac[i, offset2 + 1] = -symmWeight * Ne.x;
                jac[i, offset1] = -symmWeight * Ne.y;
                jac[i, offset2] = symmWeight * Ne.y;
                i++;

                funcs[i] = symmWeight * ((x[offset1 + 2] - x[offset2 + 2]) * Ne.y - (x[offset1 + 1] - x[offset2 + 1]) * Ne.z);
                jac[i, offset1 + 2] = symmWeight * Ne.y;
                jac[i, offset2 + 2] = -symmWeight * Ne.y;
                jac[i, offset1 + 1] = -symmWeight * Ne.z;
                jac[i, offset2 + 1] = symmWeight * Ne.z;
                i++;

                //supporting to obtain a symmetric transformation
                funcs[i] = symmWeight * (x[offset1 + 3] - x[offset2 + 3]);
                // These three rows ask both boxes of a pair to take equal scales, so each has
                // +symmWeight and -symmWeight on the matching scale entries.
                jac[i, offset1 + 3] = symmWeight;
                jac[i, offset2 + 3] = -symmWeight;
                i++;

                funcs[i] = symmWeight * (x[offset1 + 4] - x[offset2 + 4]);
                jac[i, offset1 + 4] = symmWeight;
                jac[i, offset2 + 4] = -symmWeight;
                i++;

                funcs[i] = symmWeight * (x[offset1 + 5] - x[offset2 + 5]);
                jac[i, offset1 + 5] = symmWeight;
                jac[i, offset2 + 5] = -symmWeight;
                i++;

            }

            //for contact constraints
            foreach (Contact c in contacts)
            {
                PolyProxy box1 = c.conntectingComponents[0].proxy;
                PolyProxy box2 = c.conntectingComponents[1].proxy;
                Vector3d x1 = box1.frame.GetPointLocalCoord(c.pos);
                Vector3d x2 = box2.frame.GetPointLocalCoord(c.pos);
                Vector3d s1 = box1.scale;
                Vector3d s2 = box2.scale;
                x1.x /= s1.x;
                x1.y /= s1.y;
                x1.z /= s1.z;
                x2.x /= s2.x;
                x2.y /= s2.y;
                x2.z /= s2.z;

                int offset1 = boxes.IndexOf(box1) * nParaPerUnit;
                int offset2 = boxes.IndexOf(box2) * nParaPerUnit;
                // x1, x2, the frames and the stored scales do not depend on x, so these rows are
                // linear and their derivatives are constants. The center coordinate gets 1 and -1,
                // and each scale gets the local coordinate times the frame component.
                funcs[i] = contactWeight*(x[offset1] - x[offset2] + x1.x * box1.frame.x.x * x[offset1 + 3] - x2.x * box2.frame.x.x * x[offset2 + 3] + x1.y * box1.frame.y.x * x[offset1 + 4] - x2.y * box2.frame.y.x * x[offset2 + 4] + x1.z * box1.frame.z.x * x[offset1 + 5] - x2.z * box2.frame.z.x * x[offset2 + 5]);
                jac[i, offset1] = contactWeight * 1;
                jac[i, offset2] =  -contactWeight * 1;
                jac[i, offset1 + 3] = contactWeight * x1.x * box1.frame.x.x;
                jac[i, offset2 + 3] = -contactWeight * x2.x * box2.frame.x.x;
                jac[i, offset1 + 4] = contactWeight * x1.y * box1.frame.y.x;
                jac[i, offset2 + 4] = -contactWeight * x2.y * box2.frame.y.x;
                jac[i, offset1 + 5] = contactWeight * x1.z * box1.frame.z.x;
                jac[i, offset2 + 5] = -contactWeight * x2.z * box2.frame.z.x;
                i++;

                funcs[i] = contactWeight * (x[offset1 + 1] - x[offset2 + 1] + x1.x * box1.frame.x.y * x[offset1 + 3] - x2.x * box2.frame.x.y * x[offset2 + 3] + x1.y * box1.frame.y.y * x[offset1 + 4] - x2.y * box2.frame.y.y * x[offset2 + 4] + x1.z * box1.frame.z.y * x[offset1 + 5] - x2.z * box2.frame.z.y * x[offset2 + 5]);
                jac[i, offset1 + 1] = contactWeight * 1;
                jac[i, offset2 + 1] = -contactWeight * 1;
                jac[i, offset1 + 3] = contactWeight * x1.x * box1.frame.x.y;
                jac[i, offset2 + 3] = -contactWeight * x2.x * box2.frame.x.y;
                jac[i, offset1 + 4] = contactWeight * x1.y * box1.frame.y.y;
                jac[i, offset2 + 4] = -contactWeight * x2.y * box2.frame.y.y;
                jac[i, offset1 + 5] = contactWeight * x1.z * box1.frame.z.y;
                jac[i, offset2 + 5] = -contactWeight * x2.z * box2.frame.z.y;
                i++;

                funcs[i] = contactWeight * (x[offset1 + 2] - x[offset2 + 2] + x1.x * box1.frame.x.z * x[offset1 + 3] - x2.x * box2.frame.x.z * x[offset2 + 3] + x1.y * box1.frame.y.z * x[offset1 + 4] - x2.y * box2.frame.y.z * x[offset2 + 4] + x1.z * box1.frame.z.z * x[offset1 + 5] - x2.z * box2.frame.z.z * x[offset2 + 5]);
                jac[i, offset1 + 2] = contactWeight * 1;
                jac[i, offset2 + 2] = -contactWeight * 1;
                jac[i, offset1 + 3] = contactWeight * x1.x * box1.frame.x.z;
                jac[i, offset2 + 3] = -contactWeight * x2.x * box2.frame.x.z;
                jac[i, offset1 + 4] = contactWeight * x1.y * box1.frame.y.z;
                jac[i, offset2 + 4] = -contactWeight * x2.y * box2.frame.y.z;
                jac[i, offset1 + 5] = contactWeight * x1.z * box1.frame.z.z;
                jac[i, offset2 + 5] = -contactWeight * x2.z * box2.frame.z.z;
                i++;
            }
        }

        /// <summary>
        /// Runs the solver from a copy of initialx and returns the solution vector. With useJacobi
        /// false, minlmcreatev has ALGLIB estimate derivatives by finite differences with step
        /// 0.0001. With useJacobi true, minlmcreatevj uses jacobi. Both share the same stopping
        /// settings and a cap of 10000 iterations. Init must have been called first.
        /// </summary>
        public double[] LMOptimize(bool useJacobi)
        {

            double[] x = initialx.Clone() as double[];
            double epsx = 0.0000000001;
            double diffstep = 0;
            double epsf = 0;
            int maxits = 10000;
            alglib.minlmstate state;
            alglib.minlmreport rep;
            if (!useJacobi)
            {
                //minLM
                alglib.minlmcreatev(multivariate, x, 0.0001, out state);
                alglib.minlmsetcond(state, epsx, epsf, diffstep, maxits);
                alglib.minlmoptimize(state, function, null, null);
                alglib.minlmresults(state, out x, out rep);
            }
            else
            {
                //with jacobi 
                alglib.minlmcreatevj(multivariate, x, out state);
                alglib.minlmsetcond(state, epsx, epsf, diffstep, maxits);
                alglib.minlmoptimize(state, function, jacobi, null, null);
                alglib.minlmresults(state, out x, out rep);
            }

            // Each block of six becomes a new PolyProxy with the solved center and scale and the
            // old frame axes and index. It is stored at the same position in boxes and
            // meshcomponents, which Init kept parallel. initialx is unchanged, so a later call
            // starts again from the state Init recorded.
            int boxIndex = 0;
            for (int i = 0; i < x.Length; i += 6)
            {
                PolyProxy p1 = boxes[boxIndex];
                PolyProxy p = new PolyProxy(new Vector3d(x, i), new Vector3d(x, i + 3), p1.frame.x, p1.frame.y, p1.frame.z);
                p.index = boxes[boxIndex].index;
                boxes[boxIndex] = p;
                this.meshcomponents[boxIndex].proxy = p;
                boxIndex++;
            }
            return x;
        }
    }

}
