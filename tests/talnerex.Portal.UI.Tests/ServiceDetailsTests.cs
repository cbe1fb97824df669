/*
 * Checks CombinedServiceHelper's two ways of filling a CombinedServiceInfo tree and how
 * ServiceSetDetails reads the result. GetCombinedServiceInfoFromServiceInfoDetail turns a set's
 * detail, with its nested child services, into a tree carrying the service type, mandatory flags,
 * parent links and nesting levels. InitCombinedServicePricesFromBooking copies a booking's names,
 * prices and payment methods onto existing tree nodes, matched by booking object id.
 * HasServicesWithPrice then looks through the whole tree for a visible priced node.
 */
using System;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Pages.Catalog;
using talnerex.SPS.Contracts.Portal.DataContracts;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class ServiceDetailsTests
    {
        // The details of a set become the tree the details page shows; a priced part counts only
        // while it is not hidden, also below a free mandatory part.
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void ServiceDetails_SetTree_FindsPricedVisibleParts(bool pricedPartHidden, bool expected)
        {
            var priced = new CombinedServiceElementInfo { ID = Guid.NewGuid(), ServiceName = "Licence", Price = 5m, Hidden = pricedPartHidden };
            var mandatory = new CombinedServiceElementInfo { ID = Guid.NewGuid(), ServiceName = "Laptop", IsMandatory = true, ChildServices = new[] { priced } };
            var detail = new ServiceInfoDetail { ID = Guid.NewGuid(), CombinedServiceType = CombinedServiceType.Set, ChildServices = new[] { mandatory } };

            // The tree holds the set root, the mandatory Laptop as its first child, and the priced
            // Licence below the Laptop.
            var tree = CombinedServiceHelper.GetCombinedServiceInfoFromServiceInfoDetail(detail);
            var control = new ServiceSetDetails { CombinedServiceInfo = tree };

            Assert.Equal(CombinedServiceType.Set, tree.ServiceType);
            Assert.True(tree.ChildElements[0].OrderIsMandatory);
            Assert.Same(tree.ChildElements[0], tree.ChildElements[0].ChildElements[0].ParentService);
            // The Licence sits two steps below the set root and reports NestingLevel 2.
            Assert.Equal(2, tree.ChildElements[0].ChildElements[0].NestingLevel);
            Assert.Equal(expected, control.HasServicesWithPrice);
        }

        // A booked set: the parts loaded from the bookings take the booked prices and names of
        // their own child bookings; a child booking with no part changes nothing.
        [Fact]
        public void BookingDetails_BookedPrices_GoOnTheMatchingParts()
        {
            Guid bookedPart = Guid.NewGuid(), otherPart = Guid.NewGuid();
            // Nodes are matched to bookings by BookingObjectId, not by position, and the booked
            // part is deliberately the second child.
            var tree = new CombinedServiceInfo { BookingObjectId = Guid.NewGuid() };
            tree.ChildElements.Add(new CombinedServiceInfo { BookingObjectId = otherPart });
            tree.ChildElements.Add(new CombinedServiceInfo { BookingObjectId = bookedPart });
            var booking = new ServiceBookingInfo
            {
                ServiceName = "Set",
                ChildServices = new[]
                {
                    new ServiceBookingInfo { ObjectID = bookedPart, ServiceName = "Phone", Price = 12m, PaymentMethod = PaymentMethod.Recurring },
                    new ServiceBookingInfo { ObjectID = Guid.NewGuid(), Price = 99m }
                }
            };

            CombinedServiceHelper.InitCombinedServicePricesFromBooking(tree, booking);

            Assert.Equal("Set", tree.ServiceFullName);
            Assert.Equal(12m, tree.ChildElements[1].Price);
            Assert.Equal("Phone", tree.ChildElements[1].ServiceFullName);
            Assert.Equal(PaymentMethod.Recurring, tree.ChildElements[1].PaymentMethod);
            // The unmatched node keeps the default price of zero.
            Assert.Equal(0m, tree.ChildElements[0].Price);
            Assert.True(new ServiceSetDetails { CombinedServiceInfo = tree }.HasServicesWithPrice);
        }
    }
}
