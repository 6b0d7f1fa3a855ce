using Ixdavel.Core.Placement;
using Xunit;

namespace Ixdavel.Tests.Core
{
    /// <summary>Circuits of a route.</summary>
    public class RouteCircuitTests
    {
        [Fact]
        public void A_branch_feeding_circuit_follows_the_removal_of_a_circuit_of_its_route()
        {
            // NZ_CEP_UBRAT renumbers the feeding circuit of the branches, not their own circuits.
            Assert.Equal(2, RouteCircuits.CircuitAfterRemoval(3, 2));
            Assert.Equal(1, RouteCircuits.CircuitAfterRemoval(2, 2));
            Assert.Equal(1, RouteCircuits.CircuitAfterRemoval(1, 2));
        }
    }
}
