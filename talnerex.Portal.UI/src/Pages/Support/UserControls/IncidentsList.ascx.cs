/*
 * Shows the portal's incident list as a paged data list bound to activity-class records, newest
 * first. The base list control drives loading: it asks this class for the class ID, the extra
 * columns, the where expression, the select parameters and the PagedDataList to bind. OnInit sets
 * up the row template and a header-binding hook before the base init runs. That hook hides a
 * header spacer row when the list is empty and points the header's report button at the incident
 * edit page. OnPreRender exposes the Incident type to Ajax and registers a client function that
 * calls its UpdateTicketJournal.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public class IncidentsList : ListUserControl
    {
        #region Controls

        protected PagedDataList incidentItemsList;

        protected HtmlTable mainTable;

        #endregion Controls

        #region Overrided properties

        protected override Guid ObjectClassId
        {
            get { return SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase"); }
        }

        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        #endregion

        #region Properties

        public Guid TabulatorId
        {
            get
            {
                BasePage basePage = Page as BasePage;
                // Returns Guid.Empty when the control sits on a page that is not a BasePage.
                return basePage != null ? basePage.TabulatorId : Guid.Empty;
            }
        }

        public bool ShowReportIncidentPanel
        {
            get { return _showReportIncidentPanel; }
            set { _showReportIncidentPanel = value; }
        }


        protected virtual string ReportIncidentUrl
        {
            get
            {
                // Resolved once per control instance and cached in _editIncidentUrl; later reads
                // reuse the stored string.
                if (_editIncidentUrl == null)
                    _editIncidentUrl = ResolveUrl("~/Portal/Pages/Support/EditIncident.aspx");

                return _editIncidentUrl;
            }
        }

        #endregion Properties

        #region Implementation

        protected override string GetAdditionalColumns()
        {
            return SupportHelper.GetIncidentAdditionalColumns();
        }

        protected override string GetWhereExpression()
        {
            string whereClause = SupportHelper.GetIncidentBasicWhereExpression();

            // The caller's filter is wrapped in parentheses so an OR inside it cannot escape the
            // basic incident filter: a basic expression B and a WhereExpression of A OR C give B
            // AND (A OR C).
            if (!string.IsNullOrEmpty(WhereExpression))
            {
                whereClause = string.Format("{0} AND ({1})", whereClause, WhereExpression);
            }

            return whereClause;
        }

        protected override void InitSelectParams(FragmentRequestParams selectParams)
        {
            // Column and direction pairs, so the newest incidents come first; assigned before the
            // base call runs.
            selectParams.OrderByArray = new[] { "CreatedDate", "DESC" };

            base.InitSelectParams(selectParams);
        }

        protected override PagedDataList GetDataBoundControl()
        {
            return incidentItemsList;
        }

        #endregion Implementation

        #region Event handlers

        protected override void OnInit(EventArgs e)
        {
            // Keeps the header, with its report button, on screen even when there are no
            // incidents.
            incidentItemsList.ShowHeaderWhenListIsEmpty = true;

            // Runs before base.OnInit; a template path already set is kept, and the default fills
            // in only when none was given.
            InitRowTemplate();

            incidentItemsList.ItemDataBound += IncidentItemsListItemDataBound;

            base.OnInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {

            Ajax.Utility.RegisterTypeForAjax(typeof(Incident), Page);
            string TicketJournalJS = " function UpdateTicketJournalExt(tiketId, ticketTypeId, filename) {{" +
                                    "var res = Incident.UpdateTicketJournal(tiketId, ticketTypeId, filename);" +
                                    "if (res.error != null){{talnerex.Ajax.processError(res.error);}}" +
                                    "return false;}}";

            PageHelper.RegisterClientScriptBlock(Page, "UpdateTicketJournalExt", TicketJournalJS);

            base.OnPreRender(e);
        }

        #endregion Event handlers


        private void InitRowTemplate()
        {
            if (string.IsNullOrEmpty(RowTemplate))
            {
                RowTemplate = _defaultRowTemplate;
            }
        }

        private void IncidentItemsListItemDataBound(object sender, DataListItemEventArgs e)
        {
            // Only the header item is touched here; data rows are left to the row template.
            if (e.Item.ItemType == ListItemType.Header)
            {
                InitFirstHeaderSpacer(e.Item);

                InitHeaderTemplateButtons(e);
            }
        }

        private void InitFirstHeaderSpacer(DataListItem item)
        {
            // With no rows the first spacer row in the header is hidden; a header template without
            // firstSpacerTr is left alone.
            if (item != null && incidentItemsList.DataSourceCount == 0)
            {
                HtmlTableRow spacerTr = item.FindControl("firstSpacerTr") as HtmlTableRow;

                if (spacerTr != null)
                {
                    spacerTr.Visible = false;
                }
            }
        }

        private void InitHeaderTemplateButtons(DataListItemEventArgs e)
        {
            // A header template without ReportIncidentButton is skipped without error.
            PortalButton reportIncidentButton = FindControl<PortalButton>(e.Item, "ReportIncidentButton");

            if (reportIncidentButton != null)
            {
                reportIncidentButton.NavigateUrl = ReportIncidentUrl;
            }
        }

        #region Fields

        private string _editIncidentUrl;

        /// <summary>
        /// Row template used when none is set, applied by InitRowTemplate during OnInit.
        /// </summary>
        private string _defaultRowTemplate = "~/Portal/GridTemplates/IncidentItemTemplate.ascx";

        private bool _showReportIncidentPanel = true;

        #endregion Fields
    }
}
