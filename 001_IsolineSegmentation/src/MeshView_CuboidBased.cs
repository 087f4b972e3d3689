/*
 * Finds part meshes whose sketch features match an image and places them in the scene.
 * ComputeMatches runs the extractor on the image file and assigns each feature vector to its
 * nearest k-means center to build a count histogram. It then ranks vocabulary histograms by
 * squared distance and stores up to five vocabulary indices in topmatches; when reference
 * components are set, the candidates are first narrowed through the component graph and
 * targetComponentNode is recorded. LoadCuboidComponent maps a matched image name to an .obj path,
 * loads that mesh and hands it to RegisterCuboidComponent, which moves it onto targetComponentNode
 * and may add its symmetric twin. ComputeMatches must run before LoadCuboidComponent(int), because
 * that method reads topmatches and targetComponentNode. The remaining methods snap synthesized
 * components onto their parents and pair contact slots between graph nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;
using System.Windows;
using System.Windows.Forms;
using Tao.Platform.Windows;
using System.Drawing.Imaging;
using System.IO;
using Tao.OpenGl;
using YW_PlaneFitter;

using Galif_Extractor_CSharp;

namespace IsolineSegmentation
{
    public partial class MeshView:SimpleOpenGlControl
    {
        /// <summary>
        /// This function only computes the matches but does not load any
        /// </summary>
        /// <param name="file"></param>
        public unsafe void ComputeMatches_old(string file)
        {
            // reading feature extraction from the image file
                Int32[] width = new int[] { 800 };
                // The one-element arrays are pinned below so the extractor can write the real
                // output width and height back through pointers; width[0] is later read as the
                // feature count and height[0] as the values per feature.
                Int32[] height = new int[] { 1000 };
                // The buffer's capacity, 800 * 1000 floats, is fixed by the starting values, so
                // the extractor's output has to fit in it.
                float[] features = new float[width[0] * height[0]];
                // ToCharArray adds no terminator, so "\0" is appended to hand a null-terminated
                // UTF-16 string to the extractor.
                fixed (char* filename = (file + "\0").ToCharArray())
                {
                    fixed (float* outfvec = features)
                    {
                        // All three pointers stay valid only inside these fixed blocks, so Execute
                        // must be called here and not after the blocks end.
                        fixed (int* outvecwidth = width, outvecheight = height)
                        {
                            GalifExtractor extractor = new GalifExtractor();
                            extractor.Execute(filename, outfvec, outvecwidth, outvecheight);
                        }
                    }
                }

                // Compute kmeans index of the features
                float[][] centers = kmeanscntrs;
                // The histogram has one bin per k-means center, so its length equals the number of
                // centers.
                int kcsize = centers.Length;
                int fvecw = width[0];
                int binsize = height[0];
                int[] fkmindex = new int[kcsize];
                // Features are stored back to back, binsize floats each; feature f starts at f *
                // binsize, so with binsize 500, feature 3 starts at offset 1500.
                int fcount = fvecw;
                for (int f = 0; f < fcount; f++)
                {
                    int closestc = -1;
                    int foffset = f * binsize;
                    // Only centers with a squared distance below this starting value can win; if
                    // none does, closestc stays -1 and the feature is left out of the histogram.
                    float ssd = 100000000.0f;
                    for (int c = 0; c < kcsize; c++)
                    {
                        float[] cvec = centers[c];
                        float sum = 0.0f;
                        for (int i = 0; i < binsize; i++)
                        {
                            float diff = features[foffset + i] - cvec[i];
                            sum += diff * diff;
                        }
                        if (sum < ssd)
                        {
                            ssd = sum;
                            closestc = c;
                        }
                    }
                    if (closestc != -1)
                    {
                        fkmindex[closestc]++;
                    }
                }

                // Compare kmindex with the vocabulary
                int vocsize = vocabulary.Length;
                // Matches are collected nearest first, so index 0 of topmatches is the closest
                // vocabulary entry.
                List<int> matches = new List<int>();
                {
                    // Each entry chosen as nearest is recorded here, even if the relation filter
                    // rejects it, so the next pass finds the next-nearest entry instead of the
                    // same one again.
                    List<int> checkedIndices = new List<int>();
                    // The loop ends at five matches, or through the break below once every entry
                    // has been checked.
                    while (matches.Count<int>() < 5)
                    {
                        int closestv = -1;
                        int ssd = int.MaxValue;
                        for (int i = 0; i < vocsize; i++)
                        {
                            if (!checkedIndices.Contains(i))
                            {
                                int isum = 0;
                                int[] vvec = vocabulary[i];
                                // This loop compares the two histograms over all kcsize center
                                // bins.
                                for (int f = 0; f < kcsize; f++)
                                {
                                    // Squared difference of the integer bin counts; the entry with
                                    // the smallest total across all kcsize bins wins this pass.
                                    int diff = vvec[f] - fkmindex[f];
                                    isum += diff * diff;
                                }
                                if (isum < ssd)
                                {
                                    ssd = isum;
                                    closestv = i;
                                }
                            }
                        }
                        if (closestv != -1)
                        {
                            checkedIndices.Add(closestv);
                            // With reference relations set, a candidate is kept only if its graph
                            // node has at least one edge of every required type; with none set,
                            // every nearest candidate is kept.
                            if ((referenceRelations != null) && (referenceRelations.Count > 0))
                            {
                                string comp = index2imgfilelookupmap[closestv];
                                // The text from the last underscore on is cut off to get the mesh
                                // path, so "a/b_3.png" becomes "a/b.obj"; the name must contain an
                                // underscore, and the .obj path must be a key of
                                // graphnodelookupmap.
                                comp = comp.Substring(0,comp.LastIndexOf('_')) + ".obj";
                                ComponentGraphNode compnode = graphnodelookupmap[comp];
                                bool foundrelations = true;
                                // Edge types are collected first so that each required relation
                                // costs one Contains check.
                                List<ComponentEdgeType> edgelist = new List<ComponentEdgeType>();
                                foreach (ComponentGraphEdge edge in compnode.edges)
                                {
                                    edgelist.Add(edge.type);
                                }
                                foreach (ComponentEdgeType edgetype in referenceRelations)
                                {
                                    if (!edgelist.Contains(edgetype))
                                    {
                                        foundrelations = false;
                                        break;
                                    }
                                }
                                if (foundrelations)
                                    matches.Add(closestv);
                            }
                            else
                                matches.Add(closestv);
                        }
                        else
                            break;
                    }
                    // If fewer than five candidates pass the filter, topmatches is shorter, and it
                    // is empty when none pass.
                    topmatches = matches.ToArray();
                }
        }

        /// <summary>
        /// Fills topmatches with up to five vocabulary indices nearest to the image's histogram;
        /// unlike ComputeMatches_old it limits the candidates through the component graph instead
        /// of filtering by relation, and it sets targetComponentNode for RegisterCuboidComponent.
        /// </summary>
        public unsafe void ComputeMatches(string file)
        {
            List<int> filteredVocIndeces = new List<int>();
            // Only the first reference component, relation and contact point are used, so
            // referenceRelations and referenceContactPoints need at least one entry when
            // referenceCuboidComponents is set.
            if (referenceCuboidComponents != null)
            {
                ComponentGraphNode node = referenceCuboidComponents[0].node;
                ComponentEdgeType edgetype = referenceRelations[0];
                Vector3d contactPoint = referenceContactPoints[0];
                ComponentGraphNode targetNode = null;
                double mindist = double.MaxValue;
                // Among the edges of the requested type, the neighbour nearest the contact point
                // becomes the target; with neighbours 0.4 and 1.1 away, the 0.4 one wins.
                foreach (ComponentGraphEdge edge in node.edges)
                {
                    if (edge.type == edgetype)
                    {
                        // An edge can list this node at either end, so the neighbour is whichever
                        // end is not the node.
                        ComponentGraphNode currentOtherNode = (edge.start == node) ? edge.end : edge.start;
                        double dist = (currentOtherNode.pos - contactPoint).Length();
                        if (dist < mindist)
                        {
                            targetNode = currentOtherNode;
                            mindist = dist;
                        }
                    }
                }
                // If no edge matched, targetNode is null, GetAllCompatibleNodes returns null, no
                // candidates are added and topmatches ends up empty.
                targetComponentNode = targetNode;
                List<ComponentGraphNode> nodes = GetAllCompatibleNodes(targetNode);
                if (nodes != null)
                {
                    foreach (ComponentGraphNode n in nodes)
                    {
                        // Every compatible node's mesh file must be a key of
                        // objfile2vocindexlookupmap, or the indexer throws KeyNotFoundException.
                        int vocIndex = objfile2vocindexlookupmap[n.meshfile];
                        filteredVocIndeces.Add(vocIndex);
                    }
                }
            }
            else
            {
                // Without reference components, every vocabulary entry is a candidate.
                for (int i = 0; i < vocabulary.Length; i++)
                {
                    filteredVocIndeces.Add(i);
                }
            }

            // The extraction and histogram steps below match ComputeMatches_old: the extractor
            // writes features and sizes back through pinned pointers, and each feature is counted
            // under its nearest center.
            Int32[] width = new int[] { 800 };
            Int32[] height = new int[] { 1000 };
            float[] features = new float[width[0] * height[0]];
            fixed (char* filename = (file + "\0").ToCharArray())
            {
                fixed (float* outfvec = features)
                {
                    fixed (int* outvecwidth = width, outvecheight = height)
                    {
                        GalifExtractor extractor = new GalifExtractor();
                        extractor.Execute(filename, outfvec, outvecwidth, outvecheight);
                    }
                }
            }

            // Compute kmeans index of the features
            float[][] centers = kmeanscntrs;
            int kcsize = centers.Length;
            int fvecw = width[0];
            int binsize = height[0];
            int[] fkmindex = new int[kcsize];
            int fcount = fvecw;
            // Each of the fcount features adds one count to the bin of its nearest center, so the
            // bins sum to at most fcount.
            for (int f = 0; f < fcount; f++)
            {
                int closestc = -1;
                int foffset = f * binsize;
                float ssd = 100000000.0f;
                for (int c = 0; c < kcsize; c++)
                {
                    float[] cvec = centers[c];
                    float sum = 0.0f;
                    for (int i = 0; i < binsize; i++)
                    {
                        float diff = features[foffset + i] - cvec[i];
                        sum += diff * diff;
                    }
                    if (sum < ssd)
                    {
                        ssd = sum;
                        closestc = c;
                    }
                }
                if (closestc != -1)
                {
                    fkmindex[closestc]++;
                }
            }

            // Compare kmindex with the vocabulary
            List<int> matches = new List<int>();
            {

                // The second bound and the break below keep the loop from spinning forever when
                // fewer than five candidates exist.
                while ((matches.Count<int>() < 5) && (matches.Count<int>() < filteredVocIndeces.Count))
                {
                    int closestv = -1;
                    int ssd = int.MaxValue;
                    // Because the comparison below is strict, a tie goes to the candidate that
                    // comes first in filteredVocIndeces.
                    foreach(int i in filteredVocIndeces)
                    {
                        // Entries already chosen are skipped, so each pass picks the next-nearest;
                        // if the list holds an index twice, a pass can find nothing new and the
                        // break ends the loop.
                        if (!matches.Contains(i))
                        {
                            int isum = 0;
                            int[] vvec = vocabulary[i];
                            for (int f = 0; f < kcsize; f++)
                            {
                                int diff = vvec[f] - fkmindex[f];
                                isum += diff * diff;
                            }
                            if (isum < ssd)
                            {
                                ssd = isum;
                                closestv = i;
                            }
                        }
                    }
                    if (closestv != -1)
                    {
                        matches.Add(closestv);
                    }
                    else
                        break;
                }
                // Indices are in the order they were picked, nearest first.
                topmatches = matches.ToArray();
            }
        }
        /// <summary>
        /// Takes the match at position index in topmatches; if the maps or the matches are missing,
        /// or the index is out of range, it does nothing.
        /// </summary>
        public void LoadCuboidComponent(int index)
        {
            if (index2imgfilelookupmap != null && topmatches != null && index >= 0 && index < topmatches.Length && index2imgfilelookupmap.ContainsKey(topmatches[index]))
            {
                string file = index2imgfilelookupmap[topmatches[index]];
                int lastindex_ = file.LastIndexOf('_');
                int lastindex_dot = file.LastIndexOf('.');
                // The reference index is the text between the last underscore and the last dot:
                // "dir/leg_2.png" gives rindex "2", objfilename "dir/leg.obj" and index_ref 2.
                // Int32.Parse throws FormatException if that text is not an integer.
                string rindex = file.Substring(lastindex_ + 1, lastindex_dot - lastindex_ - 1);
                string objfilename = file.Substring(0, lastindex_) + ".obj";
                int index_ref = Int32.Parse(rindex);
                StreamReader reader = new StreamReader(objfilename);
                // The mesh is read completely before the reader is closed.
                Mesh mesh = new Mesh(reader, false);
                reader.Close();
                // Graph nodes are looked up by .obj path, so the mesh file name must be a key of
                // graphnodelookupmap.
                ComponentGraphNode node = graphnodelookupmap[objfilename];
                CuboidMeshComponent c = new CuboidMeshComponent(node, mesh);
                // Placement, including any symmetric twin, happens before c is added, so a twin
                // goes into cuboidMeshComponents ahead of c.
                RegisterCuboidComponent(c, index_ref);
                cuboidMeshComponents.Add(c);
            }
        }
        /// <summary>
        /// Same as the indexed overload but takes the image path directly and makes no guard
        /// checks, so a name without an underscore or dot, or an unknown mesh, throws.
        /// </summary>
        public void LoadCuboidComponent(string imgfile)
        {
            int lastindex_ = imgfile.LastIndexOf('_');
            int lastindex_dot = imgfile.LastIndexOf('.');
            string rindex = imgfile.Substring(lastindex_ + 1, lastindex_dot - lastindex_ - 1);
            string objfilename = imgfile.Substring(0, lastindex_) + ".obj";
            int index_ref = Int32.Parse(rindex);
            StreamReader reader = new StreamReader(objfilename);
            Mesh mesh = new Mesh(reader, false);
            reader.Close();
            ComponentGraphNode node = graphnodelookupmap[objfilename];
            CuboidMeshComponent c = new CuboidMeshComponent(node, mesh);
            RegisterCuboidComponent(c, index_ref);
            cuboidMeshComponents.Add(c);
        }

        // Arranging components is hard and your algorithm may not work in all cases
        // You need to be intelligent in resolving the offset correctly
        public void RegisterCuboidComponent(CuboidMeshComponent c, int rindex)
        {
            // Placement happens only after ComputeMatches has set targetComponentNode with
            // reference components present; otherwise c keeps its loaded position.
            if ((referenceCuboidComponents != null) && (referenceCuboidComponents.Count > 0) && (targetComponentNode != null))
            {
                {
                    // The translation moves the bounding box center onto the target node's
                    // position: a target at (1,2,0) and a center at (0.5,0,0) give diff (0.5,2,0).
                    Vector3d diff = targetComponentNode.pos-c.boundingBox.center.pos;
                    Vector3d a = targetComponentNode.scale;
                    Matrix4d m = Matrix4d.TranslationMatrix(diff);
                    Matrix4d.ScalingMatrix(a.x, a.y, a.z);
                    // Only the translation m is applied to c.
                    c.Transform(m);

                    // Checking and adding a symmetry if found
                    if(targetComponentNode.symmetry!=null)
                    {
                        // The twin mesh belongs to the symmetry partner of the loaded component's
                        // own node, but it is placed at the position of the target node's symmetry
                        // partner.
                        ComponentGraphNode tsim = c.node.symmetry;
                        string sourceObjFile = tsim.meshfile;
                        StreamReader sim_reader = new StreamReader(sourceObjFile);
                        Mesh sim_mesh = new Mesh(sim_reader, false);
                        sim_reader.Close();
                        CuboidMeshComponent csim = new CuboidMeshComponent(tsim, sim_mesh);
                        // The twin is moved on its own bounding box center, not by c's offset, so
                        // both parts line up with their counterparts in the target graph.
                        Vector3d simdiff = targetComponentNode.symmetry.pos - csim.boundingBox.center.pos;
                        Matrix4d m_ = Matrix4d.TranslationMatrix(simdiff);
                        csim.Transform(m_);
                        // Only the twin is added here; the caller adds c itself.
                        cuboidMeshComponents.Add(csim);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the reference components by relation type, estimates a target center and extent
        /// from their contact points, translates c to that center and can add a symmetric twin.
        /// </summary>
        public void RegisterCuboidComponent_old(CuboidMeshComponent c, int rindex)
        {
            if ((referenceCuboidComponents!=null) && (referenceCuboidComponents.Count>0))
            {
                int i = 0;
                List<CuboidMeshComponent> supportcomponents
                    , undercomponents
                    , overcomponents;
                supportcomponents = new List<CuboidMeshComponent>();
                undercomponents = new List<CuboidMeshComponent>();
                overcomponents = new List<CuboidMeshComponent>();
                List<Vector3d> contactpoints, undercontactpoints, overcontactpoints;
                contactpoints = new List<Vector3d>();
                undercontactpoints = new List<Vector3d>();
                overcontactpoints = new List<Vector3d>();
                // referenceRelations and referenceContactPoints run parallel to
                // referenceCuboidComponents; i is post-incremented, so i-1 indexes the current
                // component.
                foreach (CuboidMeshComponent refc in referenceCuboidComponents)
                {
                    ComponentEdgeType relationtoprevious = referenceRelations[i++];
                    switch (relationtoprevious)
                    {
                        case ComponentEdgeType.Contact:
                            contactpoints.Add(referenceContactPoints[i-1]);
                            supportcomponents.Add(refc);
                            break;
                        case ComponentEdgeType.Underneath:
                            undercontactpoints.Add(referenceContactPoints[i-1]);
                            undercomponents.Add(refc);
                            break;
                            case ComponentEdgeType.Upon:
                            overcontactpoints.Add(referenceContactPoints[i - 1]);
                            overcomponents.Add(refc);
                            break;
                        default:
                            break;
                    }
                }
                Vector3d center = new Vector3d();
                Vector3d offsetvec = new Vector3d();
                // These two calls run only for their side effects; nothing here reads their
                // results.
                GetSketchImageRect();
                ObtainGLProjector();
                bool twinnode = false;
                Vector3d connectionvec = new Vector3d();
                // The groups take precedence in this order: Underneath, then Upon, then Contact;
                // only the first non-empty group sets center and offsetvec.
                if (undercomponents.Count > 0)
                {
                    i = 0;
                    foreach (CuboidMeshComponent uc in undercomponents)
                    {
                        ComponentGraphNode n1 = uc.node;
                        ComponentGraphNode n2 = null; // The one you want to find
                        Vector3d curloc = undercontactpoints[i++];
                        // Contact points are compared in the x-z plane only, so height differences
                        // do not affect which edge is chosen.
                        Vector2d curloc2W = new Vector2d(curloc.x,curloc.z);
                        double currminssd = double.MaxValue;
                        Vector3d currminlocation = new Vector3d();
                        foreach (ComponentGraphEdge edge in n1.edges)
                        {
                            if (edge.type == ComponentEdgeType.Upon)
                            {
                                // The neighbour's expected position is the reference component's
                                // box center shifted by the edge vector.
                                Vector3d nloc = edge.end.pos-edge.start.pos + uc.boundingBox.center.pos;
                                Vector2d nloc2W = new Vector2d(nloc.x, nloc.z);
                                double currssd = (nloc2W - curloc2W).Length();
                                if (currssd < currminssd)
                                {
                                    n2 = edge.end;
                                    currminssd = currssd;
                                    currminlocation = nloc;
                                }
                            }
                        }
                        if (n2 != null)
                        {
                            // Positions and scales are summed across components and averaged once
                            // the loop ends.
                            center += currminlocation;
                            offsetvec += n2.scale;
                            // If the chosen neighbour has a symmetric partner, connectionvec
                            // points from it to the partner; when several components find one, the
                            // last one found wins.
                            foreach (ComponentGraphEdge edge in n2.edges)
                            {
                                if (edge.type == ComponentEdgeType.Symmetry)
                                {
                                    twinnode = true;
                                    if (edge.end != n2)
                                    {
                                        connectionvec = edge.end.pos - edge.start.pos;
                                    }
                                    else
                                        connectionvec = edge.start.pos - edge.end.pos;
                                    break;
                                }
                            }
                        }
                    }
                    // Dividing by a count of one would change nothing, so the average is taken
                    // only for two or more components.
                    if (undercomponents.Count > 1)
                    {
                        center /= undercomponents.Count;
                        offsetvec /= undercomponents.Count;
                    }
                }
                else if (overcomponents.Count > 0)
                {
                    // Mirrors the Underneath branch, following Underneath edges from components
                    // that lie above.
                    i = 0;
                    foreach (CuboidMeshComponent oc in overcomponents)
                    {
                        ComponentGraphNode n1 = oc.node;
                        ComponentGraphNode n2 = null; // The one you want to find
                        Vector3d curloc = overcontactpoints[i++];
                        Vector2d curloc2W = new Vector2d(curloc.x, curloc.z);
                        double currminssd = double.MaxValue;
                        Vector3d currminlocation = new Vector3d();
                        foreach (ComponentGraphEdge edge in n1.edges)
                        {
                            if (edge.type == ComponentEdgeType.Underneath)
                            {
                                Vector3d nloc = edge.end.pos-edge.start.pos + oc.boundingBox.center.pos;
                                Vector2d nloc2W = new Vector2d(nloc.x, nloc.z);
                                double currssd = (nloc2W - curloc2W).Length();
                                if (currssd < currminssd)
                                {
                                    n2 = edge.end;
                                    currminssd = currssd;
                                    currminlocation = nloc;
                                }
                            }
                        }
                        if (n2 != null)
                        {
                            center += currminlocation;
                            offsetvec += n2.scale;
                            foreach (ComponentGraphEdge edge in n2.edges)
                            {
                                if (edge.type == ComponentEdgeType.Symmetry)
                                {
                                    twinnode = true;
                                    if (edge.end != n2)
                                    {
                                        connectionvec = edge.end.pos-edge.start.pos;
                                    }
                                    else
                                        connectionvec = edge.start.pos-edge.end.pos;
                                    break;
                                }
                            }
                        }
                    }
                    if (overcomponents.Count > 1)
                    {
                        center /= overcomponents.Count;
                        offsetvec /= overcomponents.Count;
                    }
                }
                else if (supportcomponents.Count > 0)
                {
                    // With a single contact point, center and offsetvec stay zero vectors.
                    int cscount = supportcomponents.Count;
                    if (cscount > 1)
                    {
                        // Each contact point b is moved to lie along the line from va, by the
                        // length of vb - va projected onto the direction between the two box
                        // centers; the updated point then serves as va for the next pair.
                        for (int a = 0; a < cscount - 1; a++)
                        {
                            int b = a + 1;
                            Vector3d va = contactpoints[a];
                            Vector3d vb = contactpoints[b];
                            Vector3d cpa = supportcomponents[a].boundingBox.center.pos;
                            Vector3d cpb = supportcomponents[b].boundingBox.center.pos;
                            Vector3d tcpb = ((cpb - cpa).Normalize());
                            Vector3d vab = ((vb - va).Normalize());
                            contactpoints[b] = va + (vb - va).Dot(tcpb) * vab;
                        }
                        // The largest per-axis gap between neighbouring contact points, wrapping
                        // around the list, gives the extents, and the points' sum gives the
                        // centroid.
                        double maxx = 0, maxy = 0, maxz = 0;
                        Vector3d tempcenter = new Vector3d();
                        for (int a = 0; a < cscount; a++)
                        {
                            int b = (a + 1) % cscount;
                            Vector3d v = contactpoints[b] - contactpoints[a];
                            maxx = Math.Max(maxx, Math.Abs(v.x));
                            maxy = Math.Max(maxy, Math.Abs(v.y));
                            maxz = Math.Max(maxz, Math.Abs(v.z));
                            tempcenter += contactpoints[a];
                        }
                        // One extent is divided by c's box scale on the same axis, and that ratio
                        // then rescales another axis: with maxx 4, maxy 2, maxz 1 and scale
                        // (2,1,1), the ratio is 4/2 = 2, neither later test holds, and maxz
                        // becomes 2, giving offsetvec (4,2,2).
                        double curarea_sum = (maxz / c.boundingBox.scale.z);
                        if ((maxx > maxy) && (maxy > maxz))
                        {
                            curarea_sum = (maxx / c.boundingBox.scale.x);
                        }
                        else if ((maxy < maxx) && (maxy < maxz))
                        {
                            curarea_sum = (maxy / c.boundingBox.scale.y);
                        }
                        if ((maxx < maxy) && (maxy < maxz))
                        {
                            maxx = curarea_sum * c.boundingBox.scale.x;
                        }
                        else if ((maxy < maxx) && (maxy < maxz))
                        {
                            maxy = curarea_sum * c.boundingBox.scale.y;
                        }
                        else
                            maxz = curarea_sum * c.boundingBox.scale.z;

                        center = tempcenter / ((double)cscount);
                        offsetvec = new Vector3d(maxx, maxy, maxz);
                    }
                }
                // The preferred axis depends on rindex: 1 picks Y, 2 picks X and any other value
                // picks Z.
                Vector3d sdir = referenceNormal;

                Vector3d bestmatchdir = new Vector3d(0, 0, 1);
                if (rindex == 1)
                    bestmatchdir = new Vector3d(0, 1, 0);
                if (rindex == 2)
                    bestmatchdir = new Vector3d(1, 0, 0);
                Matrix4d offsetrotm = Matrix4d.IdentityMatrix();
                double dotany = Math.Abs(sdir.Dot(bestmatchdir));
                {
                    // A rotation is built only when the reference normal is nearly perpendicular
                    // to that axis (|dot| below 0.3); the angle is acos of the dot, so a dot of 0
                    // gives 90 degrees.
                    if (dotany < 0.3)
                    {
                        Vector3d rotaxis = bestmatchdir.Cross(sdir).Normalize();
                        double cosangle = dotany;
                        double rotangle = Math.Acos(cosangle);
                        offsetrotm = Matrix4d.RotationMatrix(rotaxis, rotangle);
                    }

                }
                // Fix along how the component is oriented             
                Vector3d originalCenter = c.boundingBox.scale;
                Vector3d orthoorigcenter = (offsetrotm * new Vector4d(offsetvec, 1.0)).XYZ();
                // Each scale factor divides a rotated extent by c's box scale on that axis, so a
                // zero scale component yields infinity or NaN.
                Vector3d tempscale = new Vector3d(Math.Abs(orthoorigcenter.x / originalCenter.x)
                                                , Math.Abs(orthoorigcenter.y / originalCenter.y)
                                                , Math.Abs(orthoorigcenter.z / originalCenter.z));
                Vector3d translatevec = center - c.boundingBox.center.pos;
                Matrix4d tm = Matrix4d.TranslationMatrix(translatevec);
                Matrix4d sm = Matrix4d.ScalingMatrix(tempscale.x, tempscale.y, tempscale.z);
                // c is moved by translation only, from its box center to the estimated center.
                Matrix4d m = tm;
                c.Transform(m);
                if (twinnode)
                {
                    foreach (ComponentGraphEdge edge in c.node.edges)
                    {
                        if (edge.type == ComponentEdgeType.Symmetry)
                        {
                            // The twin is the other end of the first symmetry edge on c's own
                            // node.
                            ComponentGraphNode tn = edge.end == c.node?edge.start:edge.end;
                            string sourceObjFile = tn.meshfile;
                            StreamReader tn_reader = new StreamReader(sourceObjFile);
                            Mesh tn_mesh = new Mesh(tn_reader, false);
                            tn_reader.Close();
                            CuboidMeshComponent ctn = new CuboidMeshComponent(tn, tn_mesh);
                            Matrix4d m1 = Matrix4d.TranslationMatrix(connectionvec);
                            // Both matrices are translations, so the twin ends up shifted by
                            // connectionvec plus c's own offset.
                            Matrix4d m2 = m1 * m;
                            ctn.Transform(m2);
                            cuboidMeshComponents.Add(ctn);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns at most one node per spatial graph: the one nearest to node by position among
        /// those IsTopologicalCompatible accepts; graphs without a compatible node add nothing, and
        /// null input returns null.
        /// </summary>
        public List<ComponentGraphNode> GetAllCompatibleNodes(ComponentGraphNode node)
        {
            if (spatialgraphs == null || node == null)
                return null;
            List<ComponentGraphNode> nodes = new List<ComponentGraphNode>();
            foreach (ComponentGraph graph in spatialgraphs)
            {
                double minDist = double.MaxValue;
                ComponentGraphNode closestCompatibleNode = null;
                foreach (ComponentGraphNode n in graph.nodes)
                {
                    if (IsTopologicalCompatible(node, n))
                    {
                        double d = (node.pos - n.pos).Length();
                        if (d < minDist)
                        {
                            closestCompatibleNode = n;
                            minDist = d;
                        }
                    }
                }
                if (closestCompatibleNode != null)
                {
                    nodes.Add(closestCompatibleNode);
                }
            }
            return nodes;
        }

        /// <summary>
        /// Moves each synthesized component that has a parent so that its contact slot nearest to a
        /// compatible parent slot sits on that slot; a source slot at (0,1,0) and a target at
        /// (0,1.2,0) shift the component by (0,0.2,0).
        /// </summary>
        public void SnapSynthesizedComponents()
        {
            int len = synthesizedCuboidMeshComponents.Count;
            for (int i = 0; i < len; i++)
            {
                List<CuboidMeshComponent> comps = synthesizedCuboidMeshComponents[i];
                if (comps != null)
                {
                    foreach (CuboidMeshComponent c in comps)
                    {
                        // Components without a parent are left where they are.
                        if (c.node.parent != null)
                        {
                            //snap bottom to parent top
                            // find the closest compatible slots at the contacting faces
                            Slot sourceSlot=null, targetSlot=null;
                            double mindist = double.MaxValue;
                            foreach (Slot s in c.node.contactSlots)
                            {
                                foreach (Slot t in c.node.parent.contactSlots)
                                {
                                    if (IsSlotCompatible(s, t))
                                    {
                                        double d = (s.center - t.center).Length();
                                        if (d < mindist)
                                        {
                                            mindist = d;
                                            sourceSlot = s;
                                            targetSlot = t;
                                        }
                                    }
                                }
                            }
                            // If no slot pair is compatible, the component is not moved.
                            if (sourceSlot != null && targetSlot!=null)
                            {
                                Matrix4d m = Matrix4d.TranslationMatrix(targetSlot.center - sourceSlot.center);
                                c.Transform(m);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Counts, on each node, the contact slots whose symmetrySupport equals ref_slot's and
        /// reports whether the counts match: 2 and 2 give true, 2 and 1 give false.
        /// </summary>
        public bool IsComponentsSlotsCompatible(ComponentGraphNode node1, ComponentGraphNode node2, Slot ref_slot)
        {
            int n1symcount = 0, n2symcount = 0;
            foreach (Slot s in node1.contactSlots)
            {
                if (s.symmetrySupport == ref_slot.symmetrySupport)
                    n1symcount++;
            }
            foreach (Slot s in node2.contactSlots)
            {
                if (s.symmetrySupport == ref_slot.symmetrySupport)
                    n2symcount++;
            }
            return (n1symcount == n2symcount);
        }

        /// <summary>
        /// For each non-symmetry edge of node1 whose neighbour has a replacement, pairs a target
        /// slot on the replacement with a source slot on node2; the two output lists are parallel,
        /// so entry k of one goes with entry k of the other.
        /// </summary>
        public void GetCompatibleSlots(ComponentGraphNode node1, ComponentGraphNode node2, out List<Slot> sourceSlots, out List<Slot> targetSlots)
        {
            sourceSlots = new List<Slot>();
            targetSlots = new List<Slot>();
            foreach (ComponentGraphEdge edge in node1.edges)
            {
                if (edge.type != ComponentEdgeType.Symmetry)
                {
                    // The neighbour is whichever end of the edge is not node1.
                    ComponentGraphNode otherNode = edge.start == node1 ? edge.end : edge.start;
                    if (otherNode.replace != null)
                    {
                        {
                            Slot targetSlot = null, sourceSlot = null;
                            ComponentGraphNode otherNodetemplate = otherNode; // but our corresponding neighbour (G) is "otherNode"
                            ComponentGraphNode otherNodeStorage = otherNode.replace;
                            Slot commonSlot = null;
                            // commonSlot is the first contact slot of node1 that touches the
                            // neighbour; if there is none, the method throws.
                            foreach (Slot s in node1.contactSlots)
                            {
                                if (s.start == otherNodetemplate || s.end == otherNodetemplate) // and that is the slot
                                {
                                    commonSlot = s;
                                    break;
                                }
                            }
                            if (commonSlot == null)
                                throw new Exception();

                            // The first check compares the neighbour with its replacement, and the
                            // second compares node1 with node2, each counting slots with
                            // commonSlot's symmetrySupport.
                            bool correspslotsissame1 = IsComponentsSlotsCompatible(otherNodetemplate, otherNodeStorage, commonSlot); //F vs E_st
                            bool correspslotsissame2 = IsComponentsSlotsCompatible(node1, node2, commonSlot); // S vs T

                            if (!correspslotsissame1)
                            {
                                // Slot F1 ( storage : E_st ) is given a id in Slot E
                                Program.OutputText("creating target slots ", true);
                                // When the counts differ, the target slot and its symmetry partner
                                // come from CreateCorrespondingSlot, not from the replacement's
                                // own slots.
                                targetSlot = CreateCorrespondingSlot(otherNodetemplate, otherNodeStorage, commonSlot, false);
                                targetSlot.symmetry = CreateCorrespondingSlot(otherNodetemplate, otherNodeStorage, commonSlot.symmetry, false);
                            }
                            else
                            {
                                double minDist = double.MaxValue;
                                // Otherwise the nearest unused compatible slot on the replacement
                                // is taken, measured between oldcenter values; this method never
                                // sets used itself.
                                foreach (Slot s in otherNodeStorage.contactSlots)
                                {
                                    if (!s.used) // If it's already used, don't reuse it
                                    {
                                        if (IsSlotCompatible(s, commonSlot))
                                        {
                                            Vector3d v = s.oldcenter - commonSlot.oldcenter;
                                            double dist = v.Length();
                                            if (dist < minDist)
                                            {
                                                targetSlot = s;
                                                minDist = dist;
                                            }
                                        }
                                    }
                                }
                            }

                            if (targetSlot != null)
                            {
                                if (!correspslotsissame2)
                                {
                                    // Slot S ( storage : F_st ) is given a id in Slot F
                                    sourceSlot = CreateCorrespondingSlot(node1, node2, targetSlot, false);
                                    sourceSlot.symmetry = CreateCorrespondingSlot(node1, node2, targetSlot.symmetry, false);
                                }
                                else // if correspslotsissame2
                                {
                                    double minDist = double.MaxValue;
                                    // Shifting node2's slots by node1.pos - node2.pos compares
                                    // them in node1's frame: with node1 at (0,1,0) and node2 at
                                    // the origin, a slot at (0,0.5,0) is measured as (0,1.5,0).
                                    Vector3d commondiff = node1.pos - node2.pos;
                                    foreach (Slot s in node2.contactSlots)
                                    {
                                        if (IsSlotCompatible(s, commonSlot))
                                        {
                                            double dist = (s.oldcenter - targetSlot.oldcenter + commondiff).Length();
                                            if (dist < minDist)
                                            {
                                                sourceSlot = s;
                                                minDist = dist;
                                            }
                                        }
                                    }
                                }
                            }

                            // A neighbour that leaves either slot unmatched makes the whole call
                            // throw, so the out lists never reach the caller half-filled.
                            if (sourceSlot == null || targetSlot == null)
                            {
                                throw new Exception();
                            }

                            sourceSlots.Add(sourceSlot);
                            targetSlots.Add(targetSlot);
                        }
                    }

                }
            }
        }

    }
}
