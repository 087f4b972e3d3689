/*
 * Records a symmetric pair of nodes plus a third node connected to both, stored as pair first and
 * shared node last, together with the functionality of that relation. The constructor orders the
 * pair by position and stamps the functionality onto the contact slots linking each pair node to
 * the shared node; ComponentGraph.GetSymmetryTriplets picks that functionality from the edge type.
 */
using System;
using System.Collections.Generic;

using MyGeometry;

namespace SmartArrangement
{
    public class SymmetryTriplet
    {
        public bool isgroundtouching = false; //float arround, no semantic
        public bool isuptriangle = false; //the extra component is on top of the symmetry components. for example, the chair base
        public bool topple = false;
        public List<ComponentGraphNode> nodes = null;
        public Functionality functionality = Functionality.contacting;

        public List<SymmetryTriplet> compatibleTriplets = new List<SymmetryTriplet>();

        public SymmetryTriplet(ComponentGraphNode _node1, ComponentGraphNode _node2, ComponentGraphNode _cnode, Functionality t)
        {
           Vector3d p21 = (_node2.pos - _node1.pos).Normalize();
           Vector3d mid = (_node1.pos + _node2.pos) / 2;

           Vector3d x = new Vector3d(1, 0, 0);
           Vector3d z = new Vector3d(0, 0, 1);

           // A pair lying within 60 degrees of the x axis is ordered by x, otherwise by z, so
           // nodes[0] is never on the positive side of the midpoint. Positions (1,0,0) and
           // (-1,0,0) are swapped, so nodes[0] sits at x = -1.
           if (Math.Abs(p21.Dot(x)) > 0.5)
           {
               if ((_node1.pos - mid).Dot(x) > 0)
               {
                   ComponentGraphNode temp = _node1;
                   _node1 = _node2;
                   _node2 = temp;
               }
           }
           else
           {
               if ((_node1.pos - mid).Dot(z) > 0)
               {
                   ComponentGraphNode temp = _node1;
                   _node1 = _node2;
                   _node2 = temp;
               }
           }

           // Only the first pair node's edges are examined, and only an Underneath edge whose
           // start is the shared node sets isuptriangle.
           foreach (ComponentGraphEdge e in _node1.edges)
           {
               if (e.type == ComponentEdgeType.Underneath)
               {
                   if (e.start == _cnode)
                   {
                       isuptriangle = true;
                   }
               }
           }
                  

            nodes = new List<ComponentGraphNode>();
            nodes.Add(_node1);
            nodes.Add(_node2);
            nodes.Add(_cnode);
            functionality = t;

            // Ground contact is taken from the first pair node and the shared node only.
            isgroundtouching = _node1.isgroundcontact || _cnode.isgroundcontact;
            // Each contact slot between a pair node and the shared node, and its clone if there is
            // one, receives the triplet's functionality as its symmetrySupport.
            foreach (Slot s in _node1.contactSlots)
            {
                Slot s2 = s;
                ComponentGraphNode ptn = (s2.start == _node1) ? s2.end : s2.start;
                if (ptn == _cnode)
                {
                    s.symmetrySupport = t;
                    if(s.clonned != null)
                        s.clonned.symmetrySupport = t;
                }
            }
            foreach (Slot s in _node2.contactSlots)
            {
                Slot s2 = s;
                ComponentGraphNode ptn = (s2.start == _node2) ? s2.end : s2.start;
                if (ptn == _cnode)
                {
                    s.symmetrySupport = t;
                    if (s.clonned != null)
                        s.clonned.symmetrySupport = t;
                }
            }
        }
    }
}
