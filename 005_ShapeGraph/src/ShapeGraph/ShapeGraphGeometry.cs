using System.Collections.Generic;
using MyGeometry;
using System.Linq;
using System;
using Accord.Statistics.Analysis;

namespace ShapeGraph
{
	/* This class represent the model graph edges. Because structure edges used in shape analysis 
	 * may attach on the faces of part meshes, so we store the index of the attached faces 
	 * for generating hybrids.
	 */
	public class ModelGraphEdge
	{
		public int graphIdx = -1; // the belonging model graph index
		public int edgeIdx = -1; // the original edge index in the model
		
		public Vector3d oldpos; // its old center position
		public Vector3d pos; // its current center position during deformation
		public bool updated = false; // is already trasnformed in previous iteration (for symmetry constraint)

		// This is the index of the parts in model graph which the structure edge attaches.
		public int[] faceIndex = new int[2];

		/* The pairs are:
		 * 1. (0, 0) trheesome structure edge
		 * 2. (0, nodeIdx) means this edge connects to the part in model graph.
		 * 3. (1, -1) is the dummy edge in the first cycle edge.
		 * 4. (2, -1) is the dummy edge in the second cycle edge.
		 * 5. (3, -1) is the dummy edge as intermediate points in the complete graph.
		 * 6. (4, -1) is the dummy edge as radial points of a source node of the complete graph.
		 */
		public Tuple<int, int>[] edgeType = new Tuple<int, int>[2];

		// In the case of trheesome edge, only one dual structure edges attaches on the part mesh, 
		// but for other structure edges, two dual structure edges will obviously attached.
		public DualEdge[] dualEdges = new DualEdge[2] { null, null };

		public List<ModelGraphNode> conntectingNodes = null; // when this is additional moved points representing the flat condition of two cycles, only one node are given
		public List<ModelGraphEdge> adjEdges = new List<ModelGraphEdge>(); // for boundary smoothness
		public bool visitedEdgeInSearch = false;

		public bool isDummyEdge = false;
		public ModelGraphNode start = null, end = null;

		// each elemtn represents whether the adjacent edge is also adjacent to another part in the graph
		// just for whether it can be transform to that part
		public List<bool> trueAdjEdges = null; 
		
		// if this edge is in the final cycle connecting opposite edges of graph
		// record that to give constraint to intersection of the complete graph
		public List<int> cycleIndices = new List<int>(); 
		
		// this edge only belongs to no blended meshes
		public bool singleEdge = false;
		
		// this edge is a edge on one orientation of a blended mmesh and its method to check 
		// whether it propagate the part is different from other structure edges.
		public bool support = false;
		
		// this edge is used for force-driven handle-point placement
		// record the level in the complete graph of this edge
		public int level = -1;

		public ModelGraphEdge(Vector3d _pos, int gIdx, int eIdx)
		{
			oldpos = pos = _pos;
			graphIdx = gIdx; 
			edgeIdx = eIdx;
		}

		// add new part in the graph that the edge connects to
		public void AddConnectingNode (ModelGraphNode node)
		{
			// The list is created lazily, so code reading conntectingNodes before any node is
			// added sees null.
			if (conntectingNodes == null) 
			{
				conntectingNodes = new List<ModelGraphNode>();
			}
			
			if (!conntectingNodes.Contains(node))
			{
				conntectingNodes.Add(node);

				// if this is a node without edge initially and its nodes array doesn't have it, add it here
				node.AddEdge(this); 
			}
		}
		
		// update center position
		public void UpdatePos()
		{
			// Commits the current position as the new base for later TransformFromOld calls and
			// RestorePos.
			oldpos = pos;
		}
		
		public void RestorePos()
		{
			pos = oldpos;
		}
		
		// transform the center posion by Q and center as the rotation center
		public void TransformFromOld(Matrix4d Q)
		{
			Vector4d postmp = new Vector4d(oldpos, 1);
			pos = (Q * postmp).XYZ();
			updated = true;
		}
		
		public void TransformFromCurrent(Matrix4d Q)
		{
			Vector4d postmp = new Vector4d(pos, 1);
			pos = (Q * postmp).XYZ();
			updated = true;
		}
		
		/// <summary>
		/// The center overloads do not set updated, unlike the ones without a center, so symmetry
		/// passes will not see these moves.
		/// </summary>
		public void TransformFromOld(Matrix4d Q, Vector3d center)
		{
			Vector4d postmp = new Vector4d(oldpos - center, 1);
			pos = (Q * postmp).XYZ() + center;
		}
		
		public void TransformFromCurrent(Matrix4d Q, Vector3d center)
		{
			Vector4d postmp = new Vector4d(pos - center, 1);
			pos = (Q * postmp).XYZ() + center;
		}
	}

	/* This class represents all the subgraphs of the model graph
	 */
	public class Subgraph
	{
		public int graphIdx = -1; // the belonging model graph index
		public int subgraphIdx = -1; // the original subgraph index in the model graph
		
		// nodes in this subgraph, they compose a cycle
		public List<ModelGraphNode> nodeSets = null; 

	#region for determining isomorphism
		// count the numbers of type1, type2, type3 connecting nodes
		public int[] numConnNodeTypes;
		
		// in the counter clock wise direction as the nodes of nodeSets
		public List<ModelGraphNode> edgeNodes = null; // start nodes connecting structure edges (edgeNodes[i] belongs to nodeSets)
		public List<ModelGraphNode> connNodes = null; // if it connects to other bounding node, then it is the one (connNodes[i] belongs to nodeSets)
		public List<ModelGraphEdge> outgoingEdges = new List<ModelGraphEdge>(); // the outgoing edge of the edgeNodes (edgeNodes[i] -> outgoingEdges[i])
		public List<ModelGraphEdge> ingoingEdges = new List<ModelGraphEdge>(); // the ingoing edge of the connNodes (connNodes[i] -> ingoingEdges[i])
	#endregion
		
	#region for blending
		public double width = 0f, height = 0f;
		
		// for children connecting edges in tree-shaped part subgraph (in counter-clock wise order)
		public List<List<MeshComponent>> historyMCs = null;
		
		// for boundary smoothness, this is only used in the parts in (childBulkName, BULKBOUNDARY) pair
		public List<ModelGraphEdge> connEdges1 = null, connEdges2 = null; // the first and seconde outgoing edges connected to the two boundary node in counter-clock wise, another cycle
		public List<ModelGraphNode> connNodes1 = null, connNodes2 = null; // the second and last node connected to the two boundary node in counter-clock wise, another cycle
		public bool isvertical = false; // when (radialBulkName, BULKINPUT) is true, the structure edge is horizontal
		public double[] moveLimit = new double[2] { 0.0f, 0.0f }; // move limit distance of the boundary movable edges
		public double[] widheig = new double[2] { 0.0f, 0.0f }; // blend proxies of the boundary mesh components
		public double[] distToNeigs = new double[2] { 0.0f, 0.0f }; // the distance between the center to the central points of neighboring nodes (this will pushed to the boundary)
		
		// This array records two neighboring subgraphs in the relationship graph of mesh components and subgraphs.
		public Subgraph symSubgraph = null, reflectSubgraph = null; // for radial structure blend, it is the neigboring subgraph with same causality

		/* For the model component adjacent to subgraph structure (following counter-clock order), the out going edges and their adjacent
		 * nodes are considered as point set of the subgraph. However, between the the model component and the incoming edge there are 
		 * still some other subgraph strucutre. We need to put those structures into interpolation scheme. Such structure is recorded with 
		 * a cyclic edge and an extra depth flag. For the blending of the part, incoming edges and their adjacent nodes are also needed 
		 * in blended points and mesh component proxies. Because two incoming edges are symmetric, so we just need one.
		 * 
		 * When needing flip, it is to solve a difficult case. In an asymmetric cycle, even though the corresponding cycle components
		 * are already matched and transformed, because the last edge of the other cycle are moved first, generally the two corresponding 
		 * edges are in different places of the part's mesh components, for example in finger of gripper and the claw of the chair. 
		 * For example, if we first generate the claw, we need the i+1/2-th edge position of the gripper cycle to transform the other 
		 * components of the left gripper. But the the i+1/2-th edge is actually move far away, on the other side of the gripper. So 
		 * transforming other components just using the transformation of the claw part will make the structure weird, like the claw
		 * will be arranged on the other side of the gripper. Even though it can also be the normal output, we can just flip its orders
		 * to make it a normal output. For the left gripper, the order is 0, 1, 2, 3, 4, 5, 6, 7. Now to flip it we substract 7 for 
		 * each order, then we get 1, 2, 3, 4, 5, 6, 7, 0. Starting from order 7, we can directly find the i+1/2 edge to transform other
		 * components. 
		 */
		public bool flip = false;
	#endregion
		
		public Subgraph()
		{
			nodeSets = new List<ModelGraphNode> ();
		}

		public Subgraph(Subgraph sg)
		{
			graphIdx = sg.graphIdx;

			nodeSets = new List<ModelGraphNode> ();
			foreach (ModelGraphNode node in sg.nodeSets) 
				nodeSets.Add (node);

			// Counts are copied from sg so IsRoughlyMatched on this copy compares the same counts.
			numConnNodeTypes = new int[MaxNumberNodeType.MAXNODETYPE];
			if (sg.numConnNodeTypes != null) Array.Copy(sg.numConnNodeTypes, numConnNodeTypes, Math.Min(sg.numConnNodeTypes.Length, numConnNodeTypes.Length));
			
			outgoingEdges = new List<ModelGraphEdge>(sg.outgoingEdges);

			edgeNodes = new List<ModelGraphNode>(sg.edgeNodes);
			connNodes = new List<ModelGraphNode> (sg.connNodes);

			ingoingEdges = new List<ModelGraphEdge>(sg.ingoingEdges);

			flip = sg.flip;
		}

		// cut the model graph into subgraphs consisting of consecutive part meshes connected by structure edge
		public Subgraph(int gIdx, List<ModelGraphNode> nodes, List<ModelGraphEdge> outEdges, List<ModelGraphEdge> inEdges)
		{
			graphIdx = gIdx; 

			nodeSets = new List<ModelGraphNode> ();
			foreach (ModelGraphNode node in nodes)
				nodeSets.Add (node);
			
			numConnNodeTypes = new int[MaxNumberNodeType.MAXNODETYPE];

			outgoingEdges = new List<ModelGraphEdge> ();
			edgeNodes = new List<ModelGraphNode> ();
			connNodes = new List<ModelGraphNode>();
			
			if (outEdges != null) 
			{
				for (int i = 0; i < outEdges.Count; ++i)
				{
					outgoingEdges.Add (outEdges[i]);
					
					// Each outgoing edge is assumed to have at least two connecting nodes,
					// otherwise this throws.
					ModelGraphNode startNode = outEdges [i].conntectingNodes [0];
					ModelGraphNode endNode = outEdges [i].conntectingNodes [1];

					// counter-clock wise, the same as nodes in the list
					if (nodes.Contains (startNode))
					{
						edgeNodes.Add(startNode);
						connNodes.Add (endNode);
						numConnNodeTypes[endNode.nodeType]++;
					}
					else if (nodes.Contains (endNode))
					{
						edgeNodes.Add(endNode);
						connNodes.Add (startNode);
						numConnNodeTypes[startNode.nodeType]++;
					}
					else break; // for three-some structure edge
				}
			}
			
			ingoingEdges = new List<ModelGraphEdge> ();
			if (inEdges != null)
			{
				ingoingEdges.AddRange (inEdges);
			}
		}

		// rough matched with another subgraph or not
		public bool IsRoughlyMatched(Subgraph another)
		{
			bool match = true;
			// Only counts are compared, so this is a necessary, not sufficient, test;
			// IsMatchedSubgraph checks the cyclic order.
			if (outgoingEdges.Count != another.outgoingEdges.Count) return false;
			
			for (int t = 0; t < MaxNumberNodeType.MAXNODETYPE; t++)
			{
				if (numConnNodeTypes[t] != another.numConnNodeTypes[t])
				{
					match = false;
					break;
				}
			}
			return match;
		}

		// decide the order of outgoing edges in order to match another isomorphic subgraph
		public void OrderOutgoingEdges()
		{
			if (outgoingEdges.Count == 0) return;
			List<ModelGraphEdge> shiftedEdges = new List<ModelGraphEdge> ();

			ModelGraphEdge curEdge = outgoingEdges[0];
			shiftedEdges.Add(curEdge);

			// shiftedEdges grows inside this loop, so it ends only when no edge in the list has an
			// adjacent edge in outgoingEdges that is not already in the list.
			for (int i = 0; i < shiftedEdges.Count; ++i)
			{
				ModelGraphEdge edge = shiftedEdges [i];
				foreach (ModelGraphEdge eg in edge.adjEdges)
				{
					if (outgoingEdges.Contains(eg) && !shiftedEdges.Contains(eg))
					{
						// Each pass appends at most one adjacent edge not yet in the list;
						// outgoingEdges and the field order are never changed by this method.
						shiftedEdges.Add(eg);
						break;
					}
				}
			}
		}
		
		// decide the order of edge nodes in order to match another isomorphic subgraph
		public void OrderEdgeNodes()
		{
			// Distinct is lazy and ElementAt re-enumerates it each call, so the loops below are
			// quadratic in the number of edge nodes.
			IEnumerable<ModelGraphNode> distinctEdgeNodes = edgeNodes.Distinct ();

			int n = distinctEdgeNodes.Count ();
			// With zero or one distinct edge node there is nothing to order.
			if (n <= 1) return;
			
			double[,] data = new double[n, 3];
			Vector3d[] eigenDir = new Vector3d[2];
			Vector3d center;
			center = new Vector3d();

			List<Vector2d> locations = new List<Vector2d> ();
			for (int i = 0; i < n; ++i)
			{
				for (int j = 0; j < 3; ++j)
					data[i, j] = distinctEdgeNodes.ElementAt(i).meshComponent.boundingBox.center.pos[j];
				center += distinctEdgeNodes.ElementAt(i).meshComponent.boundingBox.center.pos;
			}

			center /= (double)n;
			// PCA needs at least three non-collinear centers for two meaningful components; with n
			// of 2 the second component may be degenerate.
			PrincipalComponentAnalysis pac = new PrincipalComponentAnalysis(data, AnalysisMethod.Center);
			pac.Compute();
			// The two leading principal axes span the best-fit plane of the bounding-box centers;
			// projecting onto them gives the 2D locations used for angular ordering.
			eigenDir[0] = new Vector3d(pac.Components[0].Eigenvector, 0);
			eigenDir[1] = new Vector3d(pac.Components[1].Eigenvector, 0);

			foreach (ModelGraphNode meshNode in distinctEdgeNodes)
			{
				Vector3d pos = meshNode.meshComponent.boundingBox.center.pos;
				Vector2d loc = new Vector2d((pos - center).Dot(eigenDir[0]), (pos - center).Dot(eigenDir[1]));
				locations.Add(loc);
			}

			// the same edge nodes
			List<int> nodeOrder = new List<int> (); 
			nodeOrder.Add(0);
			bool[] visited = new bool[n];
			for (int i = 0; i < n; ++i) visited[i] = false;
			visited[0] = true;
			
			// Each pass appends at most one unvisited node; if neither index is found the loop
			// does not advance, so termination relies on some candidate always existing, which
			// holds while unvisited nodes remain because every unvisited node falls into one of
			// the two branches.
			while (true)
			{
				Vector2d nl = locations[nodeOrder[nodeOrder.Count - 1]];
				Vector3d nl3d = new Vector3d(nl);
				double tt = 0.0d, minAng = double.MaxValue, maxAng = double.MinValue;
				int min_index = -1, max_index = -1;
				double small_angle = 0.01;
				
				for (int i = 1; i < n; ++i)
				{
					if (visited[i]) continue;
					Vector3d locs3d = new Vector3d(locations[i]);

					/////  calculate the angle between first two vectors in radian ////  
					double cosValue = locations[i].Dot (nl) / ((locations[i].Length()) * (nl.Length()));
					// Near-zero vectors or near-parallel pairs are snapped to 0 or pi so Acos is
					// never given a cosine slightly outside [-1, 1] from rounding, which would
					// return NaN.
					if (nl.Length() < small_angle || locations[i].Length() < small_angle) 
						tt = 0; 
					else if (Math.Abs(Math.Abs(cosValue)- 1.0f) < small_angle)
					{
						if(cosValue > 0)  tt = 0;
						else tt = Math.PI; 
					}
					else tt = Math.Acos(cosValue);  
					//////////////////////////////////////////////////////////////////
					
					Vector3d zDir = locs3d.Cross (nl3d);
					// Candidates on the positive-z side of the last placed node are preferred by
					// smallest angle; otherwise the largest angle on the other side is taken,
					// which walks the nodes in one rotational direction around the center.
					if (zDir.z > 0) 
					{
						if (tt < minAng)
						{
							minAng = tt;
							min_index = i;
						}
					}
					else
					{
						if (tt > maxAng)
						{
							maxAng = tt;
							max_index = i;
						}
					}
				}
				
				if (min_index != -1)
				{
					nodeOrder.Add(min_index);
					visited[min_index] = true;
				}
				else if (max_index != -1)
				{
					nodeOrder.Add(max_index);
					visited[max_index] = true;
				}

				if (nodeOrder.Count == n) 
				{ 
					break; 
				}
			}
			
			ReOrder(nodeOrder, distinctEdgeNodes);
		}
		
		// reorder the edge nodes and outgoing edge
		void ReOrder(List<int> nodeOrder, IEnumerable<ModelGraphNode> distinctEdgeNodes)
		{
			int num = nodeOrder.Count;
			List<ModelGraphNode> reorderEdgeNodes = new List<ModelGraphNode> ();
			List<ModelGraphEdge> reorderOutgoingEdges = new List<ModelGraphEdge> ();
			for (int i = 0; i < num; ++i)
			{
				ModelGraphNode node = distinctEdgeNodes.ElementAt(nodeOrder[i]);
				int stInd = edgeNodes.IndexOf(node);
				// Only runs of equal consecutive nodes are gathered, starting at the first
				// occurrence; edges of a node whose entries are not contiguous in edgeNodes are
				// dropped, and a node absent from edgeNodes gives IndexOf of -1, which throws on
				// the indexer.
				while(stInd < edgeNodes.Count && edgeNodes[stInd] == node)
				{
					reorderEdgeNodes.Add(node);
					reorderOutgoingEdges.Add(outgoingEdges[stInd]);
					stInd++;
				}
			}
			edgeNodes = reorderEdgeNodes;
			outgoingEdges = reorderOutgoingEdges;
		}
		
		// if two subgraph are isomorphic or not by matching their edge nodes in tree-shaped part
		public bool IsMatchedSubgraph(Subgraph other)
		{
			bool match = false;
			IEnumerable<ModelGraphNode> distinctEdgeNodes1 = edgeNodes.Distinct();
			IEnumerable<ModelGraphNode> distinctEdgeNodes2 = other.edgeNodes.Distinct();
			// Distinct keeps first-occurrence order, so the type sequences compared below follow
			// the current edgeNodes order.
			if (distinctEdgeNodes1.Count() != distinctEdgeNodes2.Count()) return false;
			
			// match most distinct
	        List<int> distinctEdgeNodes1Type = new List<int>();
	        List<int> distinctEdgeNodes2Type = new List<int>();
	        int egNodeNum = distinctEdgeNodes1.Count ();
	        for (int i = 0; i < egNodeNum; ++i)
	        {
	        	distinctEdgeNodes1Type.Add(distinctEdgeNodes1.ElementAt(i).nodeType);
				distinctEdgeNodes2Type.Add(distinctEdgeNodes2.ElementAt(i).nodeType);
	        }
	        
	        for (int i = 0; i < egNodeNum; ++i)
	        {
	            // A candidate start in other must share the type of this subgraph's first distinct
	            // edge node; the first full rotation that matches is kept and other is reordered
	            // to it.
	            if (distinctEdgeNodes2Type[i] != distinctEdgeNodes1Type[0]) continue;
	            
	            // match next
	            int nextSearchItem = 0, index = i;
	            while (nextSearchItem < egNodeNum)
	            {
	                // The modulo wraps the comparison around the cycle, so the type sequence of
	                // other is compared as a rotation of this one.
	                if (distinctEdgeNodes2Type[index % egNodeNum] != distinctEdgeNodes1Type[nextSearchItem])
	                    break;
	                else
	                {
	                    nextSearchItem++;
	                    index++;
	                }
	            }
	            
	            // matched
	            if(nextSearchItem == egNodeNum)
	            {
	               List<int> nodeOrder = new List<int>(); 
	               // Rotates the match start i to position 0, e.g. with egNodeNum 4 and i 1 the
	               // order is 1, 2, 3, 0, so ReOrder puts the node at index 1 of other's distinct
	               // list first.
	               for (int j = 0; j < egNodeNum; ++j) nodeOrder.Add((j + i) % egNodeNum);
	               other.ReOrder(nodeOrder, distinctEdgeNodes2);
	               match = true;
	               break;
	            }
	        }
	        
			return match;
		}

        // the object of type model graph needs to be cloned for using when applying codebook so that we can preserve the original model graphs in mememory
		public object Clone()
		{
			List<ModelGraphNode> nodes = new List<ModelGraphNode>();
			List<ModelGraphEdge> outEs = new List<ModelGraphEdge> ();
			List<ModelGraphEdge> inEs = new List<ModelGraphEdge> ();

			foreach(ModelGraphNode node in nodeSets)
			{
				ModelGraphNode newNode = node.Clone() as ModelGraphNode; // never return null
				newNode.originNodeIdx = node.nodeIdx;
				nodes.Add(newNode);
			}

			for (int i = 0; i < ingoingEdges.Count; ++i)
			{
				ModelGraphEdge edge = ingoingEdges[i];
				ModelGraphNode stNode = edge.conntectingNodes[0];
				ModelGraphNode edNode = edge.conntectingNodes[1];
				// IndexOf returns -1 when an ingoing edge touches a node outside nodeSets, which
				// throws on nodes[-1]; both ends must lie in this subgraph.
				int stIn = nodeSets.IndexOf(stNode);
				int edIn = nodeSets.IndexOf(edNode);
				ModelGraphEdge newInEdge = new ModelGraphEdge(edge.pos, edge.graphIdx, edge.edgeIdx);
				// AddConnectingNode also registers the new edge on the cloned node, so the clone's
				// edges refer only to cloned nodes.
				newInEdge.AddConnectingNode(nodes[stIn]);
				newInEdge.AddConnectingNode(nodes[edIn]);
				inEs.Add(newInEdge);
			}

			// outEs is passed empty, so the clone has no outgoing edges, edge nodes or connection
			// counts; only nodes, ingoing edges and flip carry over.
			Subgraph sg = new Subgraph(graphIdx, nodes, outEs, inEs);
			sg.flip = flip;
			return sg;
		}
	}
}
