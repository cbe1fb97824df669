/*
 * Fills a bulleted list with the portal's two support actions, reporting a new incident and
 * requesting a change. Each item carries its localized text and the resolved URL of its edit page.
 * The list is rebuilt on every load.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public class ReportNewIncident : BaseUserControl
    {
        #region Controls

        protected BulletedList SupportActionsList;

        protected HtmlTable mainTable;

        protected Image getSupportImage;

        #endregion Controls

        #region Overrided properties

        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        #endregion

        #region Event handlers

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            InitControls();
        }

        #endregion Event handlers

        #region Implementation

        private void InitControls()
        {
            InitSupportActionsList();
        }

        private void InitSupportActionsList()
        {
            // Cleared first so that loads on postback do not add the two items again.
            SupportActionsList.Items.Clear();

            // NEW TICKET
            SupportActionsList.Items.Add(new ListItem(GetPageString("ReportNewIncidentLinkText"),
                                                      ResolveUrl("~/Portal/Pages/Support/EditIncident.aspx")));

            // NEW CHANGE REQUEST
            SupportActionsList.Items.Add(new ListItem(GetPageString("ReportNewChangeLinkText"),
                                                      ResolveUrl("~/Portal/Pages/Support/EditChange.aspx")));
        }

        #endregion Implementation

    }
}
