/*
 * Workplace enumerations: approve or decline actions on one order, selected orders or selected
 * bookings, plus the source kinds for additional order information and delivery information.
 */
namespace talnerex.Portal.UI.Pages.Workplace
{
    public enum ApproveDeclineAction
    {
        None = 0,
        ApproveOrder = 1,
        DeclineOrder = 2,
        ApproveSelectedOrders = 3,
        DeclineSelectedOrders = 4,
        ApproveSelectedBookings = 5
    }
}

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    public enum OrderAdditionalInformationSourceType
    {
        ShoppingCart = 0,
        Booking = 1,
        Order = 2
    }

    public enum OrderDeliveryInformationSourceType
    {
        User = 0,
        Order = 1
    }
}
