/*
 * Tests Digraph<string, int>. The Graph helper builds the same three nodes and adds the edges each
 * test passes in. The checks cover IsAcyclic, inbound and outbound neighbours, rejection of
 * duplicate nodes and edges, an empty id, and edges to unknown nodes.
 */
using System;
using System.Linq;
using Xunit;

namespace Valnonex.Common.Tests
{
    public class DigraphTests
    {
        /// <summary>
        /// Static fields, so every test and every graph uses the same three Guids.
        /// </summary>
        private static readonly Guid A = Guid.NewGuid(), B = Guid.NewGuid(), C = Guid.NewGuid();

        private static Digraph<string, int> Graph(params (Guid from, Guid to)[] edges)
        {
            var graph = new Digraph<string, int>();
            graph.AddNode(A, "a");
            graph.AddNode(B, "b");
            graph.AddNode(C, "c");
            foreach (var e in edges)
                graph.AddEdge(e.from, e.to, 0);
            return graph;
        }

        [Fact]
        public void ChainIsAcyclicAndKnowsItsNeighbours()
        {
            var graph = Graph((A, B), (B, C), (A, C));
            Assert.True(graph.IsAcyclic);
            // The order of neighbours is not relied on, so both sides are sorted before comparing.
            Assert.Equal(new[] { "a", "b" }, graph.GetInbounds(C).Select(n => n.Data).OrderBy(d => d));
            Assert.Equal(new[] { B, C }.OrderBy(g => g), graph.GetOutbounds(A).Select(n => n.ID).OrderBy(g => g));
            Assert.False(graph.HasInbounds(A));
            Assert.False(graph.HasOutbounds(C));
            // A second edge between the same pair is refused with false even with another edge
            // value, and a repeated node id is refused the same way.
            Assert.False(graph.AddEdge(A, B, 1));
            Assert.False(graph.AddNode(A, "again"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CycleOrSelfLoopIsNotAcyclic(bool selfLoop)
        {
            // The self-loop case has no other cycle, so the single edge from C to itself must make
            // the graph cyclic; the other case has the cycle B to C to B.
            var graph = selfLoop ? Graph((A, B), (C, C)) : Graph((A, B), (B, C), (C, B));
            Assert.False(graph.IsAcyclic);
        }

        [Fact]
        public void RejectsEmptyIdAndEdgesToUnknownNodes()
        {
            var graph = Graph();
            Assert.Throws<ArgumentException>(() => graph.AddNode(Guid.Empty, "x"));
            // Both ends of an edge must be existing nodes; an unknown end throws, unlike a
            // duplicate edge, which only returns false.
            Assert.Throws<ArgumentException>(() => graph.AddEdge(A, Guid.NewGuid(), 0));
        }
    }
}
