using System;
using talnerex.Portal.Client.Common;
using talnerex.Portal.UI.Pages.Workplace.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Security;

namespace talnerex.Portal.UI.Pages.Workplace
{
    /// <summary>
    /// Full list of the service bookings of which the user is the consumer (the workplace's "show all").
    /// </summary>
    public class Services : BasePage
    {
        protected ServiceBookingsList serviceBookingsList;

        public override Guid TabulatorId => base.TabulatorId != Guid.Empty ? base.TabulatorId : Constants.TabulatorId_Workplace_Services;

        protected override void OnPreRender(EventArgs e)
        {
            serviceBookingsList.WhereExpression = OrderHelper.GetConsumersBasicServiceBookingWhereExpression(
                new[] { SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID }, false);
            base.OnPreRender(e);
        }
    }
}
