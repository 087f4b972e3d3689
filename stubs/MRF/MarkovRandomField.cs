// Stand-in for the native MRF optimiser wrapper MRFWrapper.MarkovRandomField: only the members this program calls.
// Minimises unary + weighted pairwise label costs, deterministically: min-sum loopy belief propagation and a
// greedy start, each polished by iterated conditional modes (ICM); the labelling of lower cost is kept.
using System;

namespace MRFWrapper
{
    public unsafe class MarkovRandomField
    {
        /// <summary>
        /// Labels numSites sites with labels 0..numLabels-1, minimising
        ///   sum_s labelCost[s*numLabels + l_s] + sum_e pairWeights[e] * labelDist[l_a*numLabels + l_b]
        /// over the numPairs edges e = (a, b) = (pairs[2e], pairs[2e+1]).
        /// labelRangeEnds[s] is the last label of site s's own range (site s owns the labels after
        /// labelRangeEnds[s-1]); when the ends form such ranges, belief propagation runs over each site's
        /// own labels only (ICM still looks at all labels). At most `iterations` rounds of each method.
        /// The labelling is written to finalLabeling (numSites entries) and its cost is returned.
        /// </summary>
        public double run(int numSites, int numLabels, double* labelCost, int numPairs, int* pairs,
            double* labelDist, int iterations, double* pairWeights, int* labelRangeEnds, int* finalLabeling)
        {
            if (numSites <= 0) return 0;
            if (numLabels <= 0) throw new ArgumentException("numLabels must be positive");
            var p = new Problem
            {
                S = numSites, L = numLabels, E = numPairs,
                unary = Copy(labelCost, (long)numSites * numLabels),
                dist = Copy(labelDist, (long)numLabels * numLabels),
                weight = Copy(pairWeights, numPairs),
                ea = new int[numPairs], eb = new int[numPairs],
            };
            var degree = new int[numSites];
            for (int e = 0; e < numPairs; e++)
            {
                int a = pairs[2 * e], b = pairs[2 * e + 1];
                if (a < 0 || a >= numSites || b < 0 || b >= numSites) throw new ArgumentException("a pair names a missing site");
                if (a == b) throw new ArgumentException("a pair joins a site to itself");
                p.ea[e] = a; p.eb[e] = b;
                degree[a]++; degree[b]++;
            }
            p.edges = new int[numSites][];
            var fill = new int[numSites];
            for (int s = 0; s < numSites; s++) p.edges[s] = new int[degree[s]];
            for (int e = 0; e < numPairs; e++) { p.edges[p.ea[e]][fill[p.ea[e]]++] = e; p.edges[p.eb[e]][fill[p.eb[e]]++] = e; }

            // candidate labels per site for belief propagation
            p.cand = new int[numSites][];
            bool ranges = labelRangeEnds != null;
            for (int s = 0; s < numSites && ranges; s++)
            {
                int first = s == 0 ? 0 : labelRangeEnds[s - 1] + 1, last = labelRangeEnds[s];
                if (first < 0 || last < first || last >= numLabels) ranges = false;
            }
            for (int s = 0; s < numSites; s++)
            {
                int first = ranges ? (s == 0 ? 0 : labelRangeEnds[s - 1] + 1) : 0;
                int last = ranges ? labelRangeEnds[s] : numLabels - 1;
                p.cand[s] = new int[last - first + 1];
                for (int i = 0; i < p.cand[s].Length; i++) p.cand[s][i] = first + i;
            }

            int[] greedy = p.Greedy();
            p.Icm(greedy, iterations);
            double best = p.Energy(greedy);
            int[] bp = p.BeliefPropagation(iterations);
            p.Icm(bp, iterations);
            double bpCost = p.Energy(bp);
            int[] label = greedy;
            if (bpCost < best) { best = bpCost; label = bp; }

            for (int s = 0; s < numSites; s++) finalLabeling[s] = label[s];
            return best;
        }

        static double[] Copy(double* src, long n)
        {
            var a = new double[n];
            for (long i = 0; i < n; i++) a[i] = src[i];
            return a;
        }

        sealed class Problem
        {
            public int S, L, E;
            public double[] unary, dist, weight;
            public int[] ea, eb;
            public int[][] edges, cand;

            double Pair(int e, int la, int lb) => weight[e] * dist[(long)la * L + lb];

            public double Energy(int[] label)
            {
                double c = 0;
                for (int s = 0; s < S; s++) c += unary[(long)s * L + label[s]];
                for (int e = 0; e < E; e++) c += Pair(e, label[ea[e]], label[eb[e]]);
                return c;
            }

            // cost of label l at site s given the labels of the sites in `known`
            double Local(int[] label, bool[] known, int s, int l)
            {
                double c = unary[(long)s * L + l];
                foreach (int e in edges[s])
                {
                    int other = ea[e] == s ? eb[e] : ea[e];
                    if (!known[other]) continue;
                    c += ea[e] == s ? Pair(e, l, label[other]) : Pair(e, label[other], l);
                }
                return c;
            }

            int Best(int[] label, bool[] known, int s)
            {
                int best = 0;
                double bestCost = double.PositiveInfinity;
                for (int l = 0; l < L; l++)
                {
                    double c = Local(label, known, s, l);
                    if (c < bestCost) { bestCost = c; best = l; }   // ties: lowest label
                }
                return best;
            }

            // sites in order, each taking its best label given the sites before it
            public int[] Greedy()
            {
                var label = new int[S];
                var known = new bool[S];
                for (int s = 0; s < S; s++) { label[s] = Best(label, known, s); known[s] = true; }
                return label;
            }

            public void Icm(int[] label, int sweeps)
            {
                var known = new bool[S];
                for (int s = 0; s < S; s++) known[s] = true;
                for (int it = 0; it < sweeps; it++)
                {
                    bool changed = false;
                    for (int s = 0; s < S; s++)
                    {
                        int l = Best(label, known, s);
                        if (l != label[s] && Local(label, known, s, l) < Local(label, known, s, label[s]))
                        {
                            label[s] = l;
                            changed = true;
                        }
                    }
                    if (!changed) break;
                }
            }

            // Synchronous, damped min-sum belief propagation over the candidate labels; returns the
            // decoded labelling of lowest energy seen.
            public int[] BeliefPropagation(int rounds)
            {
                // msg[e][0]: a -> b over cand[b]; msg[e][1]: b -> a over cand[a]
                var msg = new double[E][][];
                var next = new double[E][][];
                for (int e = 0; e < E; e++)
                {
                    msg[e] = new[] { new double[cand[eb[e]].Length], new double[cand[ea[e]].Length] };
                    next[e] = new[] { new double[cand[eb[e]].Length], new double[cand[ea[e]].Length] };
                }
                var belief = new double[S][];
                for (int s = 0; s < S; s++) belief[s] = new double[cand[s].Length];

                int[] bestLabel = null;
                double bestEnergy = double.PositiveInfinity;
                var label = new int[S];
                for (int round = 0; round <= rounds; round++)
                {
                    // beliefs from the current messages, and the labelling they give
                    for (int s = 0; s < S; s++)
                    {
                        var bel = belief[s];
                        for (int i = 0; i < bel.Length; i++) bel[i] = unary[(long)s * L + cand[s][i]];
                        foreach (int e in edges[s])
                        {
                            var m = ea[e] == s ? msg[e][1] : msg[e][0];
                            for (int i = 0; i < bel.Length; i++) bel[i] += m[i];
                        }
                        int bi = 0;
                        for (int i = 1; i < bel.Length; i++) if (bel[i] < bel[bi]) bi = i;
                        label[s] = cand[s][bi];
                    }
                    double energy = Energy(label);
                    if (energy < bestEnergy) { bestEnergy = energy; bestLabel = (int[])label.Clone(); }
                    if (round == rounds) break;

                    double change = 0;
                    for (int e = 0; e < E; e++)
                        for (int dir = 0; dir < 2; dir++)
                        {
                            int from = dir == 0 ? ea[e] : eb[e], to = dir == 0 ? eb[e] : ea[e];
                            var incoming = dir == 0 ? msg[e][1] : msg[e][0];   // to -> from, left out
                            var outm = next[e][dir];
                            double min = double.PositiveInfinity;
                            for (int j = 0; j < outm.Length; j++)
                            {
                                int lt = cand[to][j];
                                double v = double.PositiveInfinity;
                                for (int i = 0; i < cand[from].Length; i++)
                                {
                                    int lf = cand[from][i];
                                    double c = belief[from][i] - incoming[i] + (dir == 0 ? Pair(e, lf, lt) : Pair(e, lt, lf));
                                    if (c < v) v = c;
                                }
                                outm[j] = v;
                                if (v < min) min = v;
                            }
                            var old = msg[e][dir];
                            for (int j = 0; j < outm.Length; j++)
                            {
                                double v = 0.5 * old[j] + 0.5 * (outm[j] - min);
                                change = Math.Max(change, Math.Abs(v - old[j]));
                                outm[j] = v;
                            }
                        }
                    var t = msg; msg = next; next = t;
                    if (change < 1e-9) { rounds = round + 1; }   // converged: decode once more and stop
                }
                return bestLabel;
            }
        }
    }
}
