/*
 * Stores a face as paired vertex and edge lists and tests whether one face's vertices lie within
 * another's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartArrangement;

namespace ShapeGraph
{
    public class Face
    {
        public List<ModelGraphNode> vertices = null;
        public List<ModelGraphEdge> edges = null;

        public Face()
        {
            vertices = new List<ModelGraphNode>();

            edges = new List<ModelGraphEdge>();
        }

        public void AddElement(ModelGraphNode node, ModelGraphEdge edge)
        {
            vertices.Add(node);
            edges.Add(edge);
        }

        /// <summary>
        /// Containment runs either way: the smaller vertex list must appear wholly in the larger.
        /// With equal counts, f is checked against this, so an empty face always matches.
        /// </summary>
        public bool Included(Face f)
        {
            if (vertices.Count >= f.vertices.Count)
            {
                foreach (ModelGraphNode v in f.vertices)
                    if (!vertices.Contains(v))
                        return false;
            }
            else
            {
                foreach (ModelGraphNode v in vertices)
                    if (!f.vertices.Contains(v))
                        return false;
            }

            return true;
        }
    }
}
