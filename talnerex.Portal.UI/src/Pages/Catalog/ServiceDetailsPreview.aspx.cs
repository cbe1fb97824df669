/*
 * Shows service details in preview mode for the user id from the query string. Page text is taken
 * from the ServiceDetails resources.
 */
using System;

using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.Pages.Catalog
{
    public class ServiceDetailsPreview : ServiceDetails
    {
        protected override void OnInit(EventArgs e)
        {
            serviceDetailsItems.IsPreviewMode = true;
            serviceDetailsItems.PreviewUser = ConvertHelper.ParseGuid(Request.QueryString["UserId"], Guid.Empty);

            base.OnInit(e);
        }
        public override string GetPageString(string id)
        {
            return GRM.GetString(typeof(ServiceDetails), id);
        }
    }
}
