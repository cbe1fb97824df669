using System;
using System.Linq;
using System.Collections.Generic;

namespace Valnonex.Common
{
    /// <summary>
    /// Represents generic additive implementation of a directed graph.
    /// Only supports additive operations.
    /// Provides services to retrieve inbounds and outbounds vertices for given vertex.
    /// </summary>
    /// <typeparam name="TNode">Type of node.</typeparam>
    /// <typeparam name="TEdge">Type of edge.</typeparam>
    public sealed class Digraph<TNode, TEdge>
    {
        /// <summary>
        /// Nodes and edges are keyed by ID; the graph never removes either.
        /// </summary>
        private readonly Dictionary<Guid, TNode> _nodes;
        /// <summary>
        /// The key is the ordered pair, so A to B and B to A are separate edges and at most one
        /// edge exists per direction.
        /// </summary>
        private readonly Dictionary<(Guid fromID, Guid toID), TEdge> _edges;
        /// <summary>
        /// Null means not yet computed; the cached value is reset when an edge is added later.
        /// </summary>
        private bool? _isAcyclic;

        /// <summary>
        /// Creates empty directed graph.
        /// </summary>
        public Digraph()
        {
            _nodes = new Dictionary<Guid, TNode>();
            _edges = new Dictionary<(Guid fromID, Guid toID), TEdge>();
            _isAcyclic = null;
        }

        /// <summary>
        /// Collection of nodes represented by ID and Data pairs.
        /// </summary>
        public IEnumerable<Node> Nodes => _nodes.Select(kv => new Node(kv.Key, kv.Value));

        /// <summary>
        /// Collection of edges represented by StartID, EndID and Data tuples.
        /// </summary>
        public IEnumerable<Edge> Edges => _edges.Select(kv => new Edge(kv.Key.fromID, kv.Key.toID, kv.Value));

        /// <summary>
        /// Indicates whether known edges in graph form circles or not.
        /// </summary>
        public bool IsAcyclic
        {
            get
            {
                if (!_isAcyclic.HasValue)
                {
                    // Computed on first read after the graph was created or an edge was added.
                    _isAcyclic = CheckIsAcyclic();
                }
                return _isAcyclic.Value;
            }
        }

        /// <summary>
        /// Tries to add new node to the graph.
        /// </summary>
        /// <remarks>Graph does not support adding or removing items so any graph instance can be considered immutable.</remarks>
        /// <param name="nodeID">ID of the node that needs to be added.</param>
        /// <param name="node">Data of the node that needs to be added.</param>
        /// <returns>Returns true if adding operation complete successfully of false if node with such ID already exists in graph.</returns>
        public bool AddNode(Guid nodeID, TNode node)
        {
            // Guid.Empty is refused as a node ID.
            if (nodeID == Guid.Empty)
            {
                throw new ArgumentException("Node ID cannot be empty GUID.", nameof(nodeID));
            }

            // A duplicate ID leaves the existing data in place and returns false rather than
            // throwing.
            if (HasNode(nodeID))
            {
                return false;
            }

            _nodes.Add(nodeID, node);
            return true;
        }

        /// <summary>
        /// Tries to add new edge between two nodes in the graph.
        /// </summary>
        /// <remarks>Graph does not support adding or removing items so any graph instance can be considered immutable.</remarks>
        /// <param name="startNodeID">Node identifier from which edge is going.</param>
        /// <param name="endNodeID">Node identifier to which edge is toward.</param>
        /// <param name="edge">Data of new edge that needs to be added.</param>
        /// <returns>Returns true if adding operation complete successfully of false if edge between such nodes already exists.</returns>
        public bool AddEdge(Guid startNodeID, Guid endNodeID, TEdge edge)
        {
            // Both ends must already be nodes, so Node lookups on edge ends never miss.
            if (!HasNode(startNodeID))
            {
                throw new ArgumentException(string.Format("Node with ID = '{0}' does not exist.", startNodeID), nameof(startNodeID));
            }
            if (!HasNode(endNodeID))
            {
                throw new ArgumentException(string.Format("Node with ID = '{0}' does not exist.", endNodeID), nameof(endNodeID));
            }

            if (HasEdge(startNodeID, endNodeID))
            {
                return false;
            }

            // A self-loop is accepted and makes IsAcyclic false.
            _edges.Add((startNodeID, endNodeID), edge);
            _isAcyclic = null;
            return true;
        }

        /// <summary>
        /// Checks whether specified node has inbounds or not.
        /// </summary>
        /// <param name="endID">ID of node to check for inbounds.</param>
        /// <returns>Returns true if same have inbounds or false otherwise.</returns>
        public bool HasInbounds(Guid endID)
        {
            return HasInbounds(_edges.Keys, endID);
        }

        /// <summary>
        /// Checks whether specified node has outbounds or not.
        /// </summary>
        /// <param name="startID">ID of node to check for inbounds.</param>
        /// <returns>Returns true if same have inbounds or false otherwise.</returns>
        public bool HasOutbounds(Guid startID)
        {
            return HasOutbounds(_edges.Keys, startID);
        }

        /// <summary>
        /// Returns collection of nodes that are inbounds for specified node.
        /// </summary>
        /// <param name="endID">Node for to track inbounds.</param>
        /// <returns>Returns inbound nodes for specified one.</returns>
        public Node[] GetInbounds(Guid endID)
        {
            return GetInbounds(_edges.Keys, endID, _nodes);
        }

        /// <summary>
        /// Returns collection of nodes that are outbounds for specified node.
        /// </summary>
        /// <param name="startID">Node for to track outbounds.</param>
        /// <returns>Returns outbound nodes for specified one.</returns>
        public Node[] GetOutbounds(Guid startID)
        {
            return GetOutbounds(_edges.Keys, startID, _nodes);
        }

        /// <summary>
        /// Kahn's topological sort: nodes are removed once they have no incoming edges left; any
        /// edge that remains lies on or behind a cycle.
        /// </summary>
        private bool CheckIsAcyclic()
        {
            var result = new List<Guid>();

            // Works on a copy so the stored edges stay unchanged.
            var edgeIDs = new List<(Guid fromID, Guid toID)>(_edges.Keys);
            var noInboundIDs = _nodes.Keys.Where(v => !HasInbounds(v)).ToList();
            while (noInboundIDs.Count > 0)
            {
                // n = no incoming edges.Pop();
                var lastIndex = noInboundIDs.Count - 1;
                var n = noInboundIDs[lastIndex];

                // L.append(n);
                result.Add(n);

                // Taking the last item makes the list act as a stack; the order does not affect
                // the answer.
                noInboundIDs.RemoveAt(lastIndex);

                // for each node m with an edge e from n to m do
                foreach (var m in GetOutbounds(edgeIDs, n, _nodes))
                {
                    // remove edge e from the graph;
                    edgeIDs.Remove((n,m.ID));

                    // if m has no other incoming edges then
                    // insert m into no incoming edges list
                    if (!HasInbounds(edgeIDs, m.ID))
                    {
                        noInboundIDs.Add(m.ID);
                    }
                }
            }
            // For A to B, B to A, neither node starts without inbounds, both edges remain and the
            // result is false.
            return edgeIDs.Count == 0;
        }

        private bool HasNode(Guid id)
        {
            // Each inbound or outbound query scans every edge, so the cost grows with the edge
            // count.
            return _nodes.ContainsKey(id);
        }

        private bool HasEdge(Guid fromID, Guid toID)
        {
            return _edges.ContainsKey((fromID, toID));
        }

        private static bool HasInbounds(IEnumerable<(Guid fromID, Guid toID)> edgeIDs, Guid endID)
        {
            return edgeIDs.Any(e => e.toID == endID);
        }

        private static bool HasOutbounds(IEnumerable<(Guid fromID, Guid toID)> edgeIDs, Guid startID)
        {
            return edgeIDs.Any(e => e.fromID == startID);
        }

        private static Node[] GetInbounds(IEnumerable<(Guid fromID, Guid toID)> edgeIDs, Guid endID, IDictionary<Guid, TNode> nodes)
        {
            return edgeIDs.Where(k => k.toID == endID).Select(k => new Node(k.fromID, nodes[k.fromID])).ToArray();
        }

        private static Node[] GetOutbounds(IEnumerable<(Guid fromID, Guid toID)> edgeIDs, Guid startID, IDictionary<Guid, TNode> nodes)
        {
            return edgeIDs.Where(e => e.fromID == startID).Select(k => new Node(k.toID, nodes[k.toID])).ToArray();
        }

        /// <summary>
        /// Represents a node in <see cref="Digraph{TNode,TEdge}"/>.
        /// </summary>
        public sealed class Node
        {
            internal Node(Guid id, TNode data)
            {
                ID = id;
                Data = data;
            }

            /// <summary>
            /// Node ID.
            /// </summary>
            public Guid ID { get; }

            /// <summary>
            /// Stored data for node.
            /// </summary>
            public TNode Data { get; }
        }

        /// <summary>
        /// Represents an edge between two nodes in <see cref="Digraph{TNode,TEdge}"/>.
        /// </summary>
        public sealed class Edge
        {
            internal Edge(Guid fromID, Guid toID, TEdge data)
            {
                FromID = fromID;
                ToID = toID;
                Data = data;
            }

            /// <summary>
            /// ID of node where edge starts.
            /// </summary>
            public Guid FromID { get; }

            /// <summary>
            /// ID of node where edge ends.
            /// </summary>
            public Guid ToID { get; }

            /// <summary>
            /// Stored data for edge.
            /// </summary>
            public TEdge Data { get; }
        }
    }
}
