/*
 * A part arrangement wraps a set of component-graph nodes and derives from them a world-space
 * bounding box, the functionalities of the set as a whole, a principal axis and a text code.
 * ComponentGraph builds one PA for each connected subset of its nodes, then links each PA to the
 * SPAs whose combined nodes equal its own.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using MyGeometry;

namespace SmartArrangement
{
    public class PA
    {
        public string icode; //type code for learning PA importance
        //this algebraic representation is actually contrast analysis and relative ordering. meanwhile, it is a quantified directional vector
        public Vector3d principalAxis;
        public Vector2d embeddingPoint;
        /// <summary>
        /// ComponentGraph.CreateSPADict sets this to the PA's position in allPAs. Those numbers
        /// form the keys of spaDict, so they must be set before SPAs are looked up by pair.
        /// </summary>
        public int ingraphIndex = -1; //set during the stage of querying pa-apriori model in toppo-space

        public ComponentGraph hostgraph = null;
        public List<ComponentGraphNode> nodes = null;
        public List<ComponentGraphNode> leafnodes = null;
        //notice that it is possible for a part arrangement not to belong to any SPA due to the SPA structure restrication
        public List<SPA> kidSPAs = null;
        /// <summary>
        /// Positions of the nodes in the host graph's node list, filled by GetAllPartArrangements
        /// from the index combination that produced this PA.
        /// </summary>
        public int[] nodeIndices = null;        

        public int index = -1;
        public List<Functionality> functionalities = null;
       
        public PolyProxy boundingBox = null; //in world coord

        /// <summary>
        /// The calls run in a fixed order: the bounding box reads leafnodes, and the principal axis
        /// reads both the box and the functionalities, so moving GetAllLeafNodes or
        /// GetFunctionalities later would leave those inputs null.
        /// </summary>
        public PA(ComponentGraph g, List<ComponentGraphNode> _nodes)
        {
            hostgraph = g;
            nodes = _nodes;

            GetAllLeafNodes();
            GetBoundingBox();
            functionalities = ComponentGraph.GetFunctionalities(_nodes);
            GetPrincipalAxis();
            GetICode();
        }

        public void GetAllLeafNodes()
        {
            leafnodes = new List<ComponentGraphNode>();   
            foreach (ComponentGraphNode node in nodes)
            {
                leafnodes.AddRange(node.GetLeafNodes());
            }
        }

        public void GetBoundingBox()
        {
            // Collects the cuboid bounding-box points of every leaf node and fits one box around
            // all of them.
            List<Vector3d> leafverts = new List<Vector3d>();
            foreach (ComponentGraphNode node in leafnodes)
            {
                foreach (Point3 p in node.cuboidMeshComponent.boundingBox.points3)
                {
                    leafverts.Add(p.pos);
                }
            }
            boundingBox = HelperFunction.FindBoundingBox(leafverts);
        }

        //to extract the principal axis for a part-arrangement is a bit more easier than for node
        public void GetPrincipalAxis()
        {
            if (boundingBox == null) GetBoundingBox();

            // An arrangement that supports something outside itself takes the world y axis, and
            // the box analysis is skipped.
            if (functionalities.Contains(Functionality.supportive))
            {
                this.principalAxis = new Vector3d(0, 1, 0);
            }
            else
            {
                double len = boundingBox.scale.x;
                double wid = boundingBox.scale.y;
                double hei = boundingBox.scale.z;

                Vector3d dir1 = boundingBox.frame.x.Normalize(), dir2 = boundingBox.frame.y.Normalize(), dir3 = boundingBox.frame.z.Normalize();
                // The three branches sort the box extents so that len, wid and hei end up in
                // decreasing order, with dir1, dir2 and dir3 as their matching frame axes; ties go
                // to the earlier branch.
                if (len >= wid && len >= hei)
                {
                    if (wid >= hei)
                    {
                        dir2 = boundingBox.frame.y.Normalize();
                        dir3 = boundingBox.frame.z.Normalize();
                    }
                    else
                    {
                        dir2 = boundingBox.frame.z.Normalize();
                        dir3 = boundingBox.frame.y.Normalize();
                        double temp = wid;
                        wid = hei;
                        hei = temp;
                    }
                }
                else if (wid >= len && wid >= hei)
                {
                    dir1 = boundingBox.frame.y.Normalize();
                    double temp = len;
                    len = wid;
                    wid = temp;

                    if (wid >= hei)
                    {
                        dir2 = boundingBox.frame.x.Normalize();
                        dir3 = boundingBox.frame.z.Normalize();
                    }
                    else
                    {
                        dir2 = boundingBox.frame.z.Normalize();
                        dir3 = boundingBox.frame.x.Normalize();
                        double temp2 = wid;
                        wid = hei;
                        hei = temp2;
                    }
                }
                else
                {
                    dir1 = boundingBox.frame.z.Normalize();
                    double temp = len;
                    len = hei;
                    hei = temp;

                    if (wid >= hei)
                    {
                        dir2 = boundingBox.frame.y.Normalize();
                        dir3 = boundingBox.frame.x.Normalize();
                    }
                    else
                    {
                        dir2 = boundingBox.frame.x.Normalize();
                        dir3 = boundingBox.frame.y.Normalize();
                        double temp2 = wid;
                        wid = hei;
                        hei = temp2;
                    }
                }

                principalAxis = dir1;
                bool chan = false;
                double flatabs = (wid + hei) / len;
                double flatWid = wid / len;
                double flatHei = hei / (len + wid);

                // A flat, wide box switches the axis to its thinnest direction: for extents 2, 1.5
                // and 0.3 along x, y and z, flatWid is 0.75 and flatHei is 0.3/3.5, about 0.09, so
                // the axis becomes the z frame axis instead of x.
                if (flatHei < 0.25 && flatWid > 0.5) chan = true;

                if (chan)
                {
                    principalAxis = dir3;
                }
            }
        }
        
        /// <summary>
        /// Builds the code from each node's index field: nodes with index 0 and 2 give "(0-2-)".
        /// The order follows the node list, so the same nodes in another order give a different
        /// code.
        /// </summary>
        public void GetICode()
        {
            string desp = "(";
            foreach (ComponentGraphNode node in nodes)
            {
                desp += node.index + "-";
            }
            desp += ")";
            icode = desp;
        }

        /// <summary>
        /// ComponentGraph.ConnectSPAsAndPAs calls this once for each SPA whose node indices match
        /// this PA; the Contains check keeps a repeated call from adding the same SPA twice.
        /// </summary>
        public void AddKidSPA(SPA tri)
        {
            if (kidSPAs == null) kidSPAs = new List<SPA>();
            if (!kidSPAs.Contains(tri))
                kidSPAs.Add(tri);
        }

    }
}
