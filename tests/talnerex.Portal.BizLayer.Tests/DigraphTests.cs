using System;
using System.Linq;
using talnerex.Portal.BizLayer.Provisioning;
using Xunit;

namespace talnerex.Portal.BizLayer.Tests
{
    public class DigraphTests
    {
        private static readonly Guid[] Ids = { Guid.Empty, Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };

        // Booking dependencies as the provisioning watcher builds them: edges add their nodes
        // (an empty target booking id included); a cycle means the order cannot be provisioned.
        [Theory]
        [InlineData("0-1,1-2,1-3", true)]
        [InlineData("1-2,2-3,3-1", false)]
        [InlineData("0-1,2-2", false)]
        public void IsAcyclic_DetectsCycles(string edges, bool acyclic)
        {
            var graph = new Digraph();
            foreach (var edge in edges.Split(','))
                graph.AddEdge(Ids[edge[0] - '0'], Ids[edge[2] - '0']);

            Assert.Equal(acyclic, graph.IsAcyclic);
        }

        [Fact]
        public void Inbounds_AreTheProvidersOfABooking()
        {
            var graph = new Digraph();
            graph.AddEdge(Ids[1], Ids[3]);
            graph.AddEdge(Ids[2], Ids[3]);
            Assert.False(graph.AddEdge(Ids[1], Ids[3]));

            Assert.Equal(new[] { Ids[1], Ids[2] }.OrderBy(g => g), graph.GetInbounds(Ids[3]).OrderBy(g => g));
            Assert.False(graph.HasInbounds(Ids[1]));
            Assert.True(graph.HasInbounds(Ids[3]));
        }
    }
}
