/*
 * Checks Order's two conversions. One turns a booking's approval, provisioning and acceptance
 * states into a single OrderState. The other turns ProgressChainItem data into the link objects
 * shown for each step.
 */
using talnerex.Portal.UI.Components;
using talnerex.SPS.Contracts.Portal.DataContracts;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    /// <summary>The order state and progress chain the workplace shows for an order or booking.</summary>
    public class OrderProgressTests
    {
        /// <summary>
        /// Rows give approval, provisioning and acceptance, while the method takes provisioning
        /// first. Waiting approval wins over running provisioning. Approved and running gives
        /// Provisioning. Complete but not accepted gives OrderOpen. Complete and rejected gives
        /// OrderReopened. Failed provisioning gives Terminated even when accepted.
        /// </summary>
        [Theory]
        [InlineData(BookingApprovalStatus.Waiting, BookingProvisioningStatus.Running, BookingAcceptanceStatus.NotAccepted, OrderState.WaitingApproval)]
        [InlineData(BookingApprovalStatus.Approved, BookingProvisioningStatus.Running, BookingAcceptanceStatus.NotAccepted, OrderState.Provisioning)]
        [InlineData(BookingApprovalStatus.Approved, BookingProvisioningStatus.Complete, BookingAcceptanceStatus.NotAccepted, OrderState.OrderOpen)]
        [InlineData(BookingApprovalStatus.Approved, BookingProvisioningStatus.Complete, BookingAcceptanceStatus.Rejected, OrderState.OrderReopened)]
        [InlineData(BookingApprovalStatus.Approved, BookingProvisioningStatus.Failed, BookingAcceptanceStatus.Accepted, OrderState.Terminated)]
        public void BookingStates_GiveTheOrderState(BookingApprovalStatus approval, BookingProvisioningStatus provisioning, BookingAcceptanceStatus acceptance, OrderState expected)
        {
            Assert.Equal(expected, Order.ConvertBookingStatesToOrderState(provisioning, approval, acceptance));
        }

        [Fact]
        public void ProgressChainLinks_AreEncodedAndKeepTheirSubSteps()
        {
            var items = new[]
            {
                new ProgressChainItem { Title = "<b>Approval</b>", Text2 = "R&D", IsActiveStep = true, ImageSkinID = "imageApproval",
                    ChildItems = new[] { new ProgressChainItem { Title = "Manager" } } }
            };

            // Title and Text2 come back HTML-encoded, while the flags, skin id and child items
            // pass through unchanged. A null input gives an empty list.
            var links = Order.ConvertProgressChainData(items);

            Assert.Equal("&lt;b&gt;Approval&lt;/b&gt;", links[0].Title);
            Assert.Equal("R&amp;D", links[0].Text2);
            Assert.True(links[0].IsActiveStep);
            Assert.Equal("imageApproval", links[0].ImageSkinID);
            Assert.Equal("Manager", links[0].ChildItems[0].Title);
            Assert.Empty(Order.ConvertProgressChainData(null));
        }
    }
}
