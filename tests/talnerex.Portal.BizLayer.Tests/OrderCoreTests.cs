using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.Client.Common;
using talnerex.SPS.Contracts.Portal.DataContracts;
using Xunit;

namespace talnerex.Portal.BizLayer.Tests
{
    public class OrderCoreTests
    {
        // A flat-rate charge is added per ordered unit, and only when the additional costs count.
        [Theory]
        [InlineData(true, 60)]
        [InlineData(false, 0)]
        public void Order_costs_add_the_flat_rate_per_unit_when_it_counts(bool considerAdditional, decimal installation)
        {
            var costs = Order.CalculateCosts(new[]
            {
                new CalculationInfo { OrderAmount = 3, PaymentAmount = 12.5m, ChargeType = InstallationCharge.Flatrate,
                    AdditionalInstallationCharge = 20m, ConsiderAdditionalInstallationCosts = considerAdditional },
                new CalculationInfo { OrderAmount = 5, PaymentAmount = 100m, IsAdditionalService = true }
            });

            Assert.Equal(37.5m, costs.TotalHire);
            Assert.Equal(installation, costs.TotalInstallationCosts);
        }

        // The targets other items of the same service already use are offered no more, unless the
        // service allows identical instances; children are looked through and every other item is
        // visited.
        [Theory]
        [InlineData(false, 2)]
        [InlineData(true, 0)]
        public void Targets_used_by_the_same_service_are_found_in_the_whole_order(bool identicalInstances, int usedTargets)
        {
            var service = new ServiceInfo { ID = Guid.NewGuid(), AllowIdenticalInstances = identicalInstances };
            var other = new ServiceInfo { ID = Guid.NewGuid() };
            var first = new ShoppingCartItemInfoDetails(service.ID) { Service = service, TargetId = Guid.NewGuid() };
            var second = new ShoppingCartItemInfoDetails(service.ID) { Service = service, TargetId = Guid.NewGuid() };
            var parent = new ShoppingCartItemInfoDetails(other.ID) { Service = other, Items = new[] { second } };
            var newItem = new ShoppingCartItemInfoDetails(service.ID) { Service = service };
            var visited = new List<Guid>();

            ServiceHelper.GetTargetIDsForOrderItem(newItem, new[] { first, parent, newItem }, i => i.Items, i => i.Service,
                i => i.TargetId, i => i.TargetServiceId, (i, id, s) => visited.Add(id), out var targets, out var targetServices);

            Assert.Equal(usedTargets, targets.Length);
            Assert.Equal(new[] { service.ID, other.ID, service.ID }, visited);
            Assert.Empty(targetServices);
        }

        // Elements go under their combined service, additional-service bookings are left out as
        // items, and a repair checkout shows the repair service and charge.
        [Fact]
        public void Repair_checkout_nests_elements_and_shows_the_repair_service()
        {
            var table = new DataTable();
            OrderHelper.AppendAdditionalColumns(table, false);
            foreach (var column in new[] { "ItemID", "RepairServiceID", "AdditionalInstallationService" })
                table.Columns.Add(column, column == "AdditionalInstallationService" ? typeof(bool) : typeof(Guid));
            table.Columns.Add("RepairChargeType", typeof(int));
            Guid set = Guid.NewGuid(), element = Guid.NewGuid(), repairService = Guid.NewGuid();
            table.Rows.Add(Guid.Empty, false, null, null, null, null, set, repairService, false, (int)InstallationCharge.Flatrate);
            table.Rows.Add(set, false, null, null, null, null, element, Guid.Empty, false, 0);
            table.Rows.Add(element, false, null, null, null, null, Guid.NewGuid(), Guid.Empty, true, 0);

            var checkout = OrderHelper.GetCheckout(table, false, true, false);

            var item = Assert.Single(checkout);
            Assert.Equal(repairService, item.AdditionalService.ServiceID);
            Assert.Equal(InstallationCharge.Flatrate, item.ChargeType);
            Assert.Equal(element, Assert.Single(item.ServiceSetServices).ItemID);
        }

        // The order's bookings become a tree: a booking under its parent booking of the list, a
        // booking whose parent is not in the list at the top.
        [Fact]
        public void Order_bookings_form_a_tree_under_their_parent_bookings()
        {
            var set = new ServiceBookingInfo { FragmentID = Guid.NewGuid(), ObjectID = Guid.NewGuid() };
            var element = new ServiceBookingInfo { FragmentID = Guid.NewGuid(), ParentBookingId = set.FragmentID };
            var other = new ServiceBookingInfo { FragmentID = Guid.NewGuid(), ParentBookingId = Guid.NewGuid() };

            var tree = new ServiceBookingInfoCollection(new[] { set, element, other });

            Assert.Equal(new[] { set, other }, tree.Cast<ServiceBookingInfo>());
            Assert.Same(set, element.Parent);
            Assert.False(tree.GetHierarchyData(other).HasChildren);
            Assert.Same(element, tree.GetHierarchyData(set).GetChildren().Cast<ServiceBookingInfo>().Single());
        }
    }
}
