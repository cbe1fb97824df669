using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Xunit;

namespace talnerex.Portal.BizLayer.Tests
{
    public class OrderCostsTests
    {
        // The order total written to an order is its one-time costs plus one year of its
        // recurring costs, each cycle counted as often as it falls in a year.
        [Fact]
        public void Total_IsOneTimeCostsPlusOneYearOfRecurringCosts()
        {
            var costs = new OrderCostsInfo
            {
                TotalPurchase = 100m,
                TotalInstallationCosts = 20m,
                MonthlyRecurringCosts = 10m,
                QuarterlyRecurringCosts = 5m,
                SemiAnnualRecurringCosts = 3m,
                AnnualRecurringCosts = 1m,
                TotalHire = 999m
            };

            Assert.Equal(120m + 120m + 20m + 6m + 1m, costs.Total);
        }
    }
}
