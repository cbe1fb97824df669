/*
 * Incident list page driven by a search panel. On the first request the panel's filter is set to
 * open status. At pre-render, after postback events have updated it, the panel's where clause and
 * archived flag are copied into the list.
 */
using System;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Support
{
    public partial class Incidents : BasePage
    {
        public override Guid TabulatorId
        {
            get
            {
                return (base.TabulatorId != Guid.Empty) ?
                    base.TabulatorId :
                    Constants.TabulatorId_Support_Incidents;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Copied at pre-render rather than load, so a search submitted in this postback is
            // already reflected in the panel values.
            incidentsList.WhereExpression = incidentsSearchPanel.WhereClause;
            incidentsList.ConsiderArchivedData = incidentsSearchPanel.ConsiderArchivedData;
            base.OnPreRender(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Only on the first request, so a filter the user changed on a later postback is not
            // reset.
            if (!IsPostBack)
            {
                incidentsSearchPanel.SetFilterStatusOpen();
            }
        }
    }
}
