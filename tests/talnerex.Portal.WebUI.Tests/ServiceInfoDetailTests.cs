/*
 * Checks that ServiceInfoDetail.Clone copies the service, order and target fields, and that the
 * clone shares the source's Calculation object rather than a copy.
 */
using System;
using talnerex.Portal.WebUI.Wizards;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    public class ServiceInfoDetailTests
    {
        [Fact]
        public void CloneCopiesServiceOrderAndTargetDataAndSharesCalculation()
        {
            var source = new ServiceInfoDetail { ID = Guid.NewGuid(), ServiceName = "Mail", CustomFormID = Guid.NewGuid(), Quantity = 3, Payment = "monthly", TargetID = Guid.NewGuid(), SetAdditionalCharge = 2.5m };
            source.Calculation.OrderAmount = 3;

            var clone = (ServiceInfoDetail)source.Clone();

            Assert.Equal(source.ID, clone.ID);
            Assert.Equal("Mail", clone.ServiceName);
            Assert.Equal(source.CustomFormID, clone.CustomFormID);
            Assert.Equal(3, clone.Quantity);
            Assert.Equal("monthly", clone.Payment);
            // Both hold the same instance, so a change to the clone's calculation also shows in
            // the source.
            Assert.Same(source.Calculation, clone.Calculation);
            Assert.Equal(source.TargetID, clone.TargetID);
            Assert.Equal(2.5m, clone.SetAdditionalCharge);
        }
    }
}
