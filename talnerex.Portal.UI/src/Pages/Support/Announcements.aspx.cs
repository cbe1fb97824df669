/*
 * Announcement list page with a light search panel. OnInit subscribes to the panel's search click
 * and turns off term validation before base initialization. OnLoad sets the panel's header and
 * text resource ids on every request. A search click turns the entered terms and the chosen
 * combine type into a where expression and hands it to the announcements list control.
 */
using System;
using talnerex.SPS.Utility;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Utility;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.UserControls;

namespace talnerex.Portal.UI.Pages.Support
{
	public partial class Announcements : BasePage
	{
        public override Guid TabulatorId
        {
            get
            {
                return (base.TabulatorId != Guid.Empty) ?
                    base.TabulatorId :
                    Constants.TabulatorId_Support;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Subscribed during Init so the handler is already attached when the panel raises its
            // click during postback event processing.
            lightSearchPanel.SearchClick += new EventHandler<LighSearchPanelEventArgs>(LightSearchPanelSearchClick);
            lightSearchPanel.ValidateSearchTerms = false;
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitControls();
        }

        private void LightSearchPanelSearchClick(object sender, LighSearchPanelEventArgs e)
        {
            announcementsList.WhereExpression = ComposeWhereClose();
        }

        private string ComposeWhereClose()
        {
            string whereExp = string.Empty;
            // With null or empty terms the list receives an empty where expression, so the search
            // is cleared rather than left at its previous filter.
            if (!System.String.IsNullOrEmpty(lightSearchPanel.SearchTerms))
            {
                whereExp = Utility.SearchHelper.GetBaseSearchAnnouncementExpression(lightSearchPanel.SearchTerms, lightSearchPanel.SearchTermCombineType.Type);
            }
            return whereExp;
        }

		private void InitControls()
		{
            InitSearchPanel();
		}

        private void InitSearchPanel()
        {
            lightSearchPanel.HeaderTextResourceID = "AnnouncementsSearchPanel.Header";
            lightSearchPanel.TextResourceID = "AnnouncementsSearchPanel.Text";
        }
    }
}
