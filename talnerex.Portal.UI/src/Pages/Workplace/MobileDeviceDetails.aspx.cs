/*
 * Shows one mobile device's details in the same way as the computer page: the MobileDeviceID
 * request value goes to the MobileDeviceInfo control during load and also names the single
 * breadcrumb entry.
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
using talnerex.SPS.Config;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Workplace
{
    public class MobileDeviceDetails : BasePage
    {
        protected MobileDeviceInfo MobileDeviceInfoControl;
        /// <summary>
        /// The Mobile Device ID
        /// </summary>
        protected Guid MobileDeviceID { get { return ConvertHelper.ParseGuid(Request["MobileDeviceID"], Guid.Empty); } }
        public override bool KeepOnSavingNavigationHistory { get { return true; } }
        protected override void OnLoad(EventArgs e)
        {
            MobileDeviceInfoControl.MobileDeviceID = MobileDeviceID;
            base.OnLoad(e);
        }

        public override System.Collections.Generic.List<NavigationItem> GetBreadCrumpNavigationItems()
        {
            string captionString = WorkplaceHelper.GetObjectDisplayString("SPSAssetTypeMobile", MobileDeviceID);
            List<NavigationItem> pathElements = new List<NavigationItem>();
            // The breadcrumb links to the full current URL, query string included, and takes the
            // ID's string form as its third argument.
            pathElements.Add(new NavigationItem(Request.Url.ToString(), captionString, MobileDeviceID.ToString(), false));
            return pathElements;
        }
    }
}
