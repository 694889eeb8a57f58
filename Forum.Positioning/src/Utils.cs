using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Forum.Positioning
{
    /// <summary>
    /// Provides a directed or undirected graph.
    /// </summary>
    ///
    public class Graph<TValue> : IEnumerable<Edge<TValue>> where TValue : IValue
    {
        /// <summary>
        /// Maps from index1 to (index2) to measurement
        /// If IsDirected, from,to according to the ID (a number)
        /// otherwise, always index1 < index2
        /// </summary>
        private Dictionary<Beacon,Dictionary<Beacon,TValue>> measurements = new Dictionary<Beacon,Dictionary<Beacon,TValue>>();

        /// <summary>
        /// Signifies whether the graph is directed.
        /// </summary>
        public readonly bool IsDirected = false;

        /// <summary>
        /// Default constructor for a Graph.
        /// 
        /// </summary>
        /// <param name="isDirected">Whether the created graph should be directed.</param>
        public Graph(bool isDirected)
        {
            IsDirected = isDirected;
        }

        /// <summary>
        /// Returns the Graph's set value for an edge or a default value if the Graph does not contain the node.
        /// 
        /// For an undirected graph, the index enforces from &lt; to
	    /// (due to the usage of a list for each "from")
        /// </summary>
        /// <param name="from">Source node of the requested edge.</param>
        /// <param name="to">Sink node of the requested edge.</param>
        /// <returns>The requested value or default(TValue) (usually <c>null</c>) if no value is stored</returns>
        public TValue this[Beacon from, Beacon to]
        {
	        get
	        {
		        // Undirected edges are kept under one canonical key order, so (a,b) and (b,a)
		        // reach the same entry.
		        SetIndexBeacon(ref from,ref to);
		        if (!this.measurements.ContainsKey(from))
			        return default(TValue);
		        var list = this.measurements[from];
		        if (!list.ContainsKey(to))
			        return default(TValue);

		        return list[to];
	        }
	        // Setting a value replaces any existing value for the edge.
	        set
	        {
		        SetIndexBeacon(ref from,ref to);
		        if (!this.measurements.ContainsKey(from))
			        this.measurements.Add(from,new Dictionary<Beacon,TValue>());

		        var list = this.measurements[from];
		        list[to] = value;
            }
        }

        /// <summary>
        /// Retrieves whether a given node is part of this graph.
        /// </summary>
        /// <param name="beacon">Node to be checked for.</param>
        /// <returns>Is the node contained?</returns>
        public bool Contains(Beacon beacon)
        {
            if (this.measurements.ContainsKey(beacon))
                return true;

            // A beacon that only ever appears as a sink has no key of its own, so the inner
            // dictionaries also have to be searched.
            foreach (var outgoing in this.measurements.Values)
            {
                if (outgoing.ContainsKey(beacon))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Create a subgraph where some nodes have been excluded.
        /// </summary>
        /// <param name="includedNodes">Nodes to be included, all other nodes are excluded</param>
        /// <returns>Subgraph with only included nodes</returns>
        public Graph<TValue> GetSubgraph(IEnumerable<Beacon> includedNodes)
        {
            var r = new Graph<TValue>(this.IsDirected);
            foreach (Beacon from in this.measurements.Keys)
            {
                // includedNodes is enumerated again for every node and edge, so a lazy sequence is
                // evaluated many times.
                if (includedNodes.Any(x=>x.Equals(@from)))
                {
                    var outgoingEdges = this.measurements[@from];
                    foreach (Beacon to in outgoingEdges.Keys)
                    {
                        if (includedNodes.Any(x=>x.Equals(to)))
                        {
                            r[@from,to] = outgoingEdges[to];
                        }
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Returns a graph with only those edges that are present in both directions.
        /// </summary>
        /// <returns>Graph with the edges existing in both directions.</returns>
        public Graph<TValue> GetBidirectionalEdges()
        {
            var g = new Graph<TValue>(this.IsDirected);
            foreach (var edge in this)
            {
                // In an undirected graph both lookups go to the same canonical entry, so every
                // stored non-null edge passes.
                if (this[edge.From, edge.To] != null && this[edge.To, edge.From] != null)
                {
                    g[edge.From, edge.To] = edge.Value;
                }
            }

            return g;
        }


        /// <summary>
        /// Direct conversion to another value type.
        /// </summary>
        /// <typeparam name="T">Target type.</typeparam>
        /// <param name="convert">Function to convert between types.</param>
        /// <returns>Converted graph.</returns>
        public Graph<T> ConvertTo<T>(Func<TValue, T> convert) where T : IValue
        {
            var g = new Graph<T>(this.IsDirected);
            foreach (var edge in this)
            {
                g[edge.From,edge.To] = convert(edge.Value);
            }

            return g;
        }

        /// <summary>
        /// Returns a graph where all edge values are returned from the given function.
        /// </summary>
        /// <param name="mapping">Function to map between edge values</param>
        /// <returns>New graph with changed edge values.</returns>
        public Graph<TValue> Map(Func<TValue, TValue> mapping)
        {
            var g = new Graph<TValue>(this.IsDirected);
            foreach (var edge in this)
            {
                g[edge.From,edge.To] = mapping(edge.Value);
            }

            return g;
        }

        /// <summary>
        /// Removes arch directions from a directed graph, e.g. edges (a,b) and (b,a) are consolidated.
        /// </summary>
        /// <param name="combineEdges">Function to combine two edges (both directions are passed in case of a and b existing)</param>
        /// <returns>Consolidated graph</returns>
        public Graph<TValue> CreateUndirected(Func<TValue,TValue,TValue> combineEdges)
        {
            // An undirected graph comes back as the same instance, not a copy, so changes to the
            // result also affect this graph.
            if (!this.IsDirected)
                return this;

            var g = new Graph<TValue>(false);
            foreach (Edge<TValue> edge in this)
            {
                TValue value = edge.Value;
                // The undirected indexer canonicalises the order, so an edge seen earlier in
                // either direction is found here.
                var otherEdgeValue = g[edge.To, edge.From];
                TValue newValue;
                // A stored value equal to default(TValue) counts as absent and is not combined.
                if (!EqualityComparer<TValue>.Default.Equals(otherEdgeValue, default(TValue)))
                {
                    //There already has been the edge b->a, combine it with a->b
                    newValue = combineEdges(otherEdgeValue, value);
                }
                else
                {
                    //First instance of a->b (or b->a), just save it without the direction
                    newValue = value;
                }

                g[edge.From, edge.To] = newValue;
            }

            return g;
        }

        /// <summary>
        /// Removes a node from the graph.
        /// </summary>
        /// <param name="node">Node to be removed.</param>
        public void Remove(Beacon node)
        {
            //Delete list from this node:
            if (this.measurements.ContainsKey(node))
                this.measurements.Remove(node);
            
            //Delete all references to this node:
            foreach (Beacon v in this.measurements.Keys)
            {
                var list = this.measurements[v];
                if (list.ContainsKey(node))
                    list.Remove(node);
            }
        }


        /// <summary>
        /// Removes an edge from the graph. Will not delete lists (unless from == to).
        /// </summary>
        /// <param name="from">Source node of edge to be removed.</param>
        /// <param name="to">Sink node of edge to be removed.</param>
        public void Remove(Beacon from, Beacon to)
        {
            // For an undirected graph the edge is removed in whichever order the beacons are
            // passed.
            SetIndexBeacon(ref from,ref to);
            if (this.measurements.ContainsKey(from))
            {
                var otherlist = this.measurements[from];
                if (otherlist.ContainsKey(to))
                {
                    otherlist.Remove(to);
                }
            }
        }

        /// <summary>
        /// Produces the union of two graphs. Will contain all nodes and edges of either graph.
        /// </summary>
        /// <param name="other">Other graph to merge edges into.</param>
        /// <param name="combineEdges">Function to be applied to an edge if it is present in both graphs, if <c>null</c>, the other graph's will be used.</param>
        /// <returns>Union of the two graphs</returns>
        /// <exception cref="System.ArgumentException">Throws if the graphs are not consistent in being directed or not</exception>
        public Graph<TValue> Merge(Graph<TValue> other, Func<TValue, TValue, TValue> combineEdges = null)
        {
            // Edge keys are canonicalised differently in the two kinds of graph, so the kinds
            // cannot be mixed.
            if (!this.IsDirected.Equals(other.IsDirected))
                throw new ArgumentException("Cannot merge directed and undirected graphs");

            var g = new Graph<TValue>(this.IsDirected);
            foreach (var edge in this)
            {
                g[edge.From,edge.To] = edge.Value;
            }

            foreach (var edge in other)
            {
                //The original edgevalue for merging (if one exists)
                TValue old;
                var value = edge.Value;
            
                // old is only assigned when combineEdges is non-null, and this short-circuit
                // guarantees it is read only after that assignment.
                if (combineEdges != null && !EqualityComparer<TValue>.Default.Equals(old = g[edge.From, edge.To], default(TValue)))
                {
                    //Merging, use both edges (function will handle this)
                    value = combineEdges(old, value);
                }

                //No merging or combine function, will use edge value of other graph
                g[edge.From,edge.To] = value;
            }

            return g;
        }

        /// <summary>
        /// Fills the graph with all indirectly achievable edges. Does not consider the value of intermediate nodes.
        /// </summary>
        /// <returns>Graph with all reachable edges filled in.</returns>
        public Graph<TValue> FillIndirectDistances()
        {
            //Get number of nodes
            int count = this.NodeCount;

            //Construct distance matrix with needed data
            var D = new IValue[count,count];
            // Nodes get dense indices in the order they are first met, as a source or as a sink.
            var nodeToIndex = new Dictionary<Beacon, int>();
            foreach (Beacon node in this.measurements.Keys)
            {
                //get index of "from" node
                if (!nodeToIndex.ContainsKey(node))
                    nodeToIndex[node] = nodeToIndex.Count;

                //distance from x to x is always 0
                D[nodeToIndex[node], nodeToIndex[node]] = default(TValue);
                var list = this.measurements[node];

                //Copy value from existing nodes
                foreach (Beacon v in list.Keys)
                {
                    //get index of "to" node
                    if (!nodeToIndex.ContainsKey(v))
                        nodeToIndex[v] = nodeToIndex.Count;

                    D[nodeToIndex[node], nodeToIndex[v]] = list[v];
                    if (!this.IsDirected)
                    {
                        //an undirected Graph will always have opposing edges
                        D[nodeToIndex[v], nodeToIndex[node]] = list[v];
                    }
                }
            }

            //Create shortest path distances
            ShortestPath.CreateAllPaths(D,null);

            //Create a new graph with all edge information
            var r = new Graph<TValue>(this.IsDirected);
            
            // Self-edges are left out, and every ordered pair is written, with undirected pairs
            // collapsing to one canonical entry.
            foreach (Beacon from in nodeToIndex.Keys)
                foreach (Beacon to in nodeToIndex.Keys)
                    if (!from.Equals(to))
                        r[from,to] = (TValue) D[nodeToIndex[from],nodeToIndex[to]];

            return r;
        }

        /// <summary>
        /// Returns the number of nodes in this graph.
        /// </summary>
        public int NodeCount
        {
            get
            {
                int l = 0;

                var seen = new Dictionary<Beacon,bool>();

                // A beacon can be a source key and a sink of other beacons, so the seen set stops
                // it being counted twice.
                foreach (Beacon from in this.measurements.Keys)
                {
                    if (!seen.ContainsKey(from))
                    {
                        l++;
                        seen[from] = true;
                    }
                    

                    var outgoingEdges = this.measurements[from];
                    foreach (Beacon to in outgoingEdges.Keys)
                    {
	                    if (!seen.ContainsKey( to ) )
	                    {
		                    l++;
                            seen[to] = true;
	                    }
                    }
                }

                return l;
            }
        }

        /// <summary>
        /// Returns a collection of nodes in this graph.
        /// </summary>
        public IEnumerable<Beacon> Nodes
        {
            get
            {
                // The result is a snapshot list, so later changes to the graph do not affect it.
                var r = new List<Beacon>();

                var seen = new Dictionary<Beacon, bool>();

                foreach (Beacon from in this.measurements.Keys)
                {
                    if (!seen.ContainsKey(from))
                    {
                        r.Add(from);
                        seen[from] = true;
                    }


                    var outgoingEdges = this.measurements[from];
                    foreach (Beacon to in outgoingEdges.Keys)
                    {
                        if (!seen.ContainsKey(to))
                        {
                            r.Add(to);
                            seen[to] = true;
                        }
                    }
                }

                return r;
            }
        }

        private void SetIndexBeacon(ref Beacon from, ref Beacon to)
        {
            if (this.IsDirected)
            {
                //always valid, don't mess!
            }
            else 
			if (from.GetHashCode() > to.GetHashCode())
			{
				var t = from;
				from = to;
				to = t;
			}
        }

        public IEnumerator<Edge<TValue>> GetEnumerator()
        {
            // The edges are copied first, so the graph can be changed while the returned
            // enumerator is in use.
            var l = new List<Edge<TValue>>();
            foreach (Beacon from in this.measurements.Keys)
            {
                var dict = this.measurements[from];
                foreach (Beacon to in dict.Keys)
                {
                    l.Add(new Edge<TValue>() { From = from, To = to, Value = dict[to] });
                }
            }

            return l.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// An edge from one node to another in a graph.
    /// </summary>
    public class Edge<TValue> where TValue : IValue
    {
        public Beacon From { get; set; }

        public Beacon To { get; set; }

        public TValue Value { get; set; }

        public override string ToString()
        {
            // A null value is printed explicitly instead of as an empty string.
            return Value==null ? From+"->"+To+"=(null)" : From+"->"+To+"="+Value;
        }
    } 

}
