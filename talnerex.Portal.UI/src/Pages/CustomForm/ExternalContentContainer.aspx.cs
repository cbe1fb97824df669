/*
 * Points the Container iframe at the URL of the tabulator named by the TabulatorID query value. A
 * missing or non-GUID value, or an unknown tab, leaves its src as the markup set it.
 */
using System;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.BizLayer.Client.Tabulators;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.CustomForm
{
    public partial class ExternalContentContainer : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Guid tabId;
            if (!Guid.TryParse(this.Request.QueryString["TabulatorID"], out tabId))
            {
                return;
            }

            TabulatorInfo tab = TabulatorManager.Instance.GetTabInfo(tabId);
            if (tab == null)
            {
                return;
            }

            this.Container.Attributes["src"] = tab.Url;
        }
    }
}
