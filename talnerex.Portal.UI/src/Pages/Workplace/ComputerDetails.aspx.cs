/*
 * Shows one computer's details: the ComputerID query or form value is handed to the ComputerInfo
 * control during load, and the same ID supplies a single breadcrumb entry captioned with the
 * object's display string.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Workplace.UserControls;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Workplace
{
    public class ComputerDetails : BasePage
    {
        protected ComputerInfo ComputerInfoControl;
        /// <summary>
        /// The Computer ID
        /// </summary>
        protected Guid ComputerID { get { return ConvertHelper.ParseGuid(Request["ComputerID"], Guid.Empty); } }
        public override bool KeepOnSavingNavigationHistory { get { return true; } }
        protected override void OnLoad(EventArgs e)
        {
            // Set before base.OnLoad so the ID is in place before the page's Load handlers run and
            // before child controls load.
            ComputerInfoControl.ComputerID = ComputerID;
            base.OnLoad(e);
        }

        public override System.Collections.Generic.List<NavigationItem> GetBreadCrumpNavigationItems()
        {
            string captionString = WorkplaceHelper.GetObjectDisplayString("SPSComputerType", ComputerID);
            List<NavigationItem> pathElements = new List<NavigationItem>();
            pathElements.Add(new NavigationItem(Request.Url.ToString(), captionString, ComputerID.ToString(), false));
            return pathElements;
        }
    }
}
