using System;
using talnerex.Portal.UI.Pages.Workplace.UserControls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Workplace
{
    /// <summary>
    /// Full list of the user's hardware (the workplace's "show all"), narrowed by the hardware filters.
    /// </summary>
    public class Hardware : BasePage
    {
        protected HardwaresFilters hardwaresFilters;
        protected HardwaresList hardwaresList;

        public override Guid TabulatorId => base.TabulatorId != Guid.Empty ? base.TabulatorId : Constants.TabulatorID_Workplace_Hardware;

        protected override void OnPreRender(EventArgs e)
        {
            hardwaresList.WhereExpression = hardwaresFilters.WhereClause;
            base.OnPreRender(e);
        }
    }
}
