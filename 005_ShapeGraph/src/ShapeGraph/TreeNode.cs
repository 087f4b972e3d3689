/*
 * Tree node holding two integer indices, a parent reference given at construction and a list of
 * children that starts empty.
 */
using System.Collections.Generic;

namespace ShapeGraph
{
    public class TreeNode
    {
        public int index;
        public int eindex;

        public TreeNode parent;
        
        public List<TreeNode> children = null;

        public TreeNode(int idx, int eidx, TreeNode prt)
        {
            index = idx;
            eindex = eidx;

            parent = prt;
            
            children = new List<TreeNode>();
        }
    }
}
