using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace talnerex.Portal.BizLayer.Provisioning
{
	/// <summary>
	/// Directed graph of booking IDs as ProvisioningWatcher uses it: adding an edge adds its ends,
	/// inbounds are the IDs of the start nodes. (Valnonex.Common.Digraph&lt;TNode, TEdge&gt; wants its
	/// nodes added first and refuses Guid.Empty, which the watcher's rows can carry.)
	/// </summary>
	public sealed class Digraph
	{
		private readonly HashSet<Guid> _nodes = new HashSet<Guid>();
		private readonly HashSet<(Guid fromID, Guid toID)> _edges = new HashSet<(Guid fromID, Guid toID)>();

		public bool AddEdge(Guid startNodeID, Guid endNodeID)
		{
			_nodes.Add(startNodeID);
			_nodes.Add(endNodeID);
			return _edges.Add((startNodeID, endNodeID));
		}

		public bool HasInbounds(Guid endID)
		{
			return _edges.Any(e => e.toID == endID);
		}

		public Guid[] GetInbounds(Guid endID)
		{
			return _edges.Where(e => e.toID == endID).Select(e => e.fromID).ToArray();
		}

		/// <summary>
		/// Kahn's sort: true when removing nodes without inbounds removes every edge.
		/// </summary>
		public bool IsAcyclic
		{
			get
			{
				var edges = new List<(Guid fromID, Guid toID)>(_edges);
				var free = new Stack<Guid>(_nodes.Where(n => !edges.Any(e => e.toID == n)));
				while (free.Count > 0)
				{
					var n = free.Pop();
					foreach (var edge in edges.Where(e => e.fromID == n).ToList())
					{
						edges.Remove(edge);
						if (!edges.Any(e => e.toID == edge.toID))
							free.Push(edge.toID);
					}
				}
				return edges.Count == 0;
			}
		}

		public override string ToString()
		{
			var text = new StringBuilder("Digraph:");
			foreach (var edge in _edges)
				text.AppendFormat(" {0}->{1};", edge.fromID, edge.toID);
			return text.ToString();
		}
	}
}
