/*
 * Records a triplet made of a pair of components and a centre component. It orders the pair by
 * side and sets flags for stacking and ground contact. It also writes the given functionality onto
 * every contact slot linking either pair member to the centre node, including each slot's cloned
 * copy.
 */
using System;
using System.Collections.Generic;
using MyGeometry;

namespace SmartArrangement
{
    //the detected smallset repeating units
    public class SymmetryTriplet
    {
        public bool isgroundtouching = false;
        public bool isuptriangle = false;//the component is stacking
        public bool topple = false;
        public List<ComponentGraphNode> nodes;
        public Functionality functionality = Functionality.contacting;
        /// <summary>
        /// Starts empty and nothing in the constructor fills it; topple is likewise left false.
        /// </summary>
        public List<SymmetryTriplet> compatibleTriplets = new List<SymmetryTriplet>();

        public SymmetryTriplet(ComponentGraphNode _node1, ComponentGraphNode _node2, ComponentGraphNode _cnode, Functionality t)
        {
            Vector3d dist = _node2.pos - _node1.pos; Vector3d ndist = dist.Normalize();
            Vector3d center = (_node1.pos + _node2.pos) / 2;
            Vector3d xaxis = new Vector3d(1, 0, 0);
            Vector3d zaxis = new Vector3d(0, 0, 1);
            // When the pair lies mostly along x (direction within 60 degrees of it), it is swapped
            // so _node1 has the smaller x; e.g. node1 at x = 3 and node2 at x = 1 swap. Otherwise
            // the same rule uses z.
            if (Math.Abs(ndist.Dot(xaxis)) > 0.5)
            {
                Vector3d offset = _node1.pos - center;
                if (offset.Dot(xaxis) > 0)
                {
                    ComponentGraphNode tmp = _node1;
                    _node1 = _node2; _node2 = tmp;
                }
            }
            else
            {
                if ((_node1.pos - center).Dot(zaxis) > 0)
                {
                    ComponentGraphNode tmp = _node1;
                    _node1 = _node2; _node2 = tmp;
                }
            }
            // Set only when the first node of the ordered pair has an Underneath edge that starts
            // at the centre node.
            foreach (ComponentGraphEdge e in _node1.edges)
            {
                if (e.type == ComponentEdgeType.Underneath && e.start == _cnode)
                {
                    isuptriangle = true;
                }
            }

            // nodes keeps the order first, second, centre.
            nodes = new List<ComponentGraphNode>();
            nodes.Add(_node1);
            nodes.Add(_node2);
            nodes.Add(_cnode);
            functionality = t;

            // Only _node1 and the centre node are checked for ground contact.
            if (_node1.isgroundcontact || _cnode.isgroundcontact)
            {
                isgroundtouching = true;
            }

            foreach (Slot slot in _node1.contactSlots)
            {
                ComponentGraphNode tmp = slot.start == _node1 ? slot.end : slot.start;
                if (tmp == _cnode)
                {
                    slot.symmetrySupport = t;
                    if (slot.clonned != null)
                    {
                        slot.clonned.symmetrySupport = t;
                    }
                }
            }
            foreach (Slot slot in _node2.contactSlots)
            {
                ComponentGraphNode tmp = slot.start == _node2 ? slot.end : slot.start;
                if (tmp == _cnode)
                {
                    slot.symmetrySupport = t;
                    if (slot.clonned != null)
                    {
                        slot.clonned.symmetrySupport = t;
                    }
                }
            }
       
        }
    }
}
