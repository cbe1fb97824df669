/*
 * Incident detail page that takes the incident id and the archived-data flag from the query
 * string. It passes both to the incident control in OnInit, before base initialization, so the
 * control has them for the rest of the page lifecycle. The breadcrumb shows the incident's display
 * string only when a valid id was given.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.HtmlControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Support.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility;
using GRM = talnerex.SPS.WebUI.Resources.GRM;

namespace talnerex.Portal.UI.Pages.Support
{
    public partial class IncidentDetails : BasePage
    {
        /// <summary>
        /// Guid.Empty doubles as "not parsed yet", so a missing or invalid IncidentId is parsed
        /// again on each access and keeps yielding Guid.Empty.
        /// </summary>
        private Guid _incidentId;
        public Guid IncidentID
        {
            get
            {
                if (_incidentId == Guid.Empty)
                {
                    _incidentId = ConvertHelper.ParseGuid(Request.QueryString["IncidentId"], Guid.Empty);
                }
                return _incidentId;
            }
        }

        private bool ConsiderArchivedData
        {
            // Only a value that parses to exactly 1 enables archived data; any other number yields
            // false.
            get { return ConvertHelper.ParseInt(Request.QueryString["ConsiderArchivedData"], 0) == 1; }
        }

        public override bool KeepOnSavingNavigationHistory
        {
            get { return true; }
        }

        public override Guid TabulatorId
        {
            get
            {
                return Constants.TabulatorId_Incidents;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Set before base.OnInit so the child control is configured before the rest of
            // initialization runs.
            incident.IncidentID = IncidentID;
            incident.ConsiderArchivedData = ConsiderArchivedData;

            base.OnInit(e);
        }

        public override List<NavigationItem> GetBreadCrumpNavigationItems()
        {
            var result = new List<NavigationItem>();
            // Without a valid id the breadcrumb list stays empty.
            if (IncidentID != Guid.Empty)
            {
                NavigationItem incidentItem = null;
                incidentItem = new NavigationItem(null, SupportHelper.GetIncidentDisplayString(IncidentID));
                result.Add(incidentItem);
            }
            return result;
        }

        protected override HtmlMeta GetBrowserCompatibilityMetaSection()
        {
            return BrowserHelper.BrowserSupportsPasteFromClipboard(HttpContext.Current.Request) ? SupportHelper.GetMetaSectionIeEdge() : null;
        }
    }
}
