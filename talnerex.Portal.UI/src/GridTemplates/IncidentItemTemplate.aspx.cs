/*
 * Renders one row of the user's incident list. It formats the ticket title, the state and the
 * solved-until or closed date from the bound row, and decides which actions the current user may
 * take. Archived rows (IsArchived column present and equal to 1) get a details link flagged
 * ConsiderArchivedData=1, and every button except details is hidden for them. The other buttons
 * depend on the incident state, on whether the viewer initiated it, and on two global
 * service-catalog switches read from GlobalConfigurationProvider. Each button's client script is
 * bound to the incident ID.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Components;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.Portal.UI.GridTemplates
{
    public class IncidentItemTemplate : BaseGridTemplate
    {
        public PortalButton DetailsButton;
        public PortalButton WithdrawButton;
        public PortalButton ReopenButton;
        public PortalButton RateButton;
        public PortalButton AddCommentButton;
        public PortalButton AddAttachmentButton;
        public HtmlTableCell buttonsContainer;
        public HtmlTable mainTable;

        public override HtmlTable MainTableControl { get { return mainTable; } }
        public override Control ButtonsContainer { get { return buttonsContainer; } }
        protected string IncidentString
        {
            get
            {
                return GetPageString("Incident");
            }
        }
        protected string InicidentIDTitle
        {
            get
            {
                return string.Format("{0} - {1}", GetValue("TicketNumber"), GetValue("Subject"));
            }
        }

        protected string StateString
        {
            get
            {
                return GetValue("StateString");
            }
        }

        /// <summary>
        /// Result sets without an IsArchived column count as not archived.
        /// </summary>
        bool IsArchived { get { return DataRow.Table.Columns.Contains("IsArchived") && GetValue<int>("IsArchived") == 1; } }

        protected string CloseOrSolvedUntilLabel
        {
            get
            {
                var state = GetValue<ActivityState>("State");

                // Closed incidents show the Closed label with ClosedDate, and every other state
                // shows SolvedUntil with SolutionPoint.
                return state == ActivityState.StrClosed ? GetPageString("Closed") : GetPageString("SolvedUntil");
            }
        }

        protected string CloseOrSolvedUntilDate
        {
            get
            {
                var state = GetValue<ActivityState>("State");
                var closedOrSolvedDate = state == ActivityState.StrClosed ? GetLocalDateValue("ClosedDate") : GetLocalDateValue("SolutionPoint");

                // A DateTime.MinValue result is shown as empty text.
                return closedOrSolvedDate == DateTime.MinValue ? string.Empty : closedOrSolvedDate.ToString();
            }
        }

        protected virtual string ReportIncidentUrl
        {
            get
            {
                return ResolveUrl("~/Portal/Pages/Support/EditIncident.aspx");
            }
        }

        protected virtual string IncidentDetailsUrl
        {
            get
            {
                return ResolveUrl("~/Portal/Pages/Support/IncidentDetails.aspx");
            }
        }

        /// <summary>
        /// Returns an empty string when the row has no incident ID. Otherwise it adds IncidentID
        /// and the archive flag, giving for example
        /// "...IncidentDetails.aspx?IncidentID=&lt;id&gt;&amp;ConsiderArchivedData=0" for a live
        /// row.
        /// </summary>
        private string GetIncidentUrl(string pageUrl)
        {
            string incidentDetailsUrl = string.Empty;
            Guid incidentID = GetValue<Guid>("Expression-ObjectID");
            if (incidentID != Guid.Empty)
            {
                incidentDetailsUrl = string.Format("{0}?IncidentID={1}&ConsiderArchivedData={2}", pageUrl, incidentID, IsArchived ? "1" : "0");
            }

            return incidentDetailsUrl;
        }

        protected override void InitTemplateButtons()
        {
            var incidentState = GetValue<ActivityState>("State");
            var inititator = GetValue<Guid>("Initiator");
            var incidentID = GetValue<Guid>("Expression-ObjectID");

            DetailsButton.NavigateUrl = GetIncidentUrl(IncidentDetailsUrl);

            // Read once, so every rule below uses the same archive test.
            var isArchived = IsArchived;
            var featureEnabled = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowWithdrawIncident;
            // Withdraw needs the AllowWithdrawIncident switch, a live row, the initiator as viewer
            // and a state other than closed.
            var allowWithdraw = (featureEnabled && !isArchived && CurrentUserID == inititator && incidentState != ActivityState.StrClosed);
            WithdrawButton.Visible = allowWithdraw;
            WithdrawButton.OnClientClick = string.Format("WithdrawIncident('{0}')", incidentID);

            var disableTicketReopening = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.DisableTicketReopening;
            // Reopen covers the opposite case: only closed, non-archived incidents, and only while
            // DisableTicketReopening is off. It does not require the viewer to be the initiator.
            ReopenButton.Visible = !isArchived && incidentState == ActivityState.StrClosed && !disableTicketReopening;
            ReopenButton.OnClientClick = string.Format("ReopenIncident('{0}')", incidentID);

            // AllowRating is parsed with a default of 0, so a missing or unparsable value hides
            // the Rate button.
            RateButton.Visible = !isArchived && ConvertHelper.ParseInt(DataRow["AllowRating"], 0) == 1;
            RateButton.OnClientClick = string.Format("RateIncident('{0}')", incidentID);

            // Comments and attachments follow the same rule as withdraw apart from the global
            // switch: live row, initiator as viewer, not closed.
            var allowAddComment = !isArchived && CurrentUserID == inititator && incidentState != ActivityState.StrClosed;
            AddCommentButton.Visible = allowAddComment;
            AddCommentButton.OnClientClick = string.Format("AddCommentIncident('{0}')", incidentID);

            AddAttachmentButton.Visible = !isArchived && CurrentUserID == inititator && incidentState != ActivityState.StrClosed;
            // Client code run after an upload; when a file name came back, it updates the ticket
            // journal.
            var script = "if(fileName.length>0){{UpdateTicketJournalExt(ticket, ticketType, fileName);}}";
            AddAttachmentButton.OnClientClick = SupportHelper.GetTicketUploadAttachementScript(incidentID, SVMConst.IncidentTypeId, null, null, script);

            // Rate ranks first and withdraw last in the button colour priority.
            ItemTemplateButtonsColorPriority.Add(RateButton, 1);
            ItemTemplateButtonsColorPriority.Add(DetailsButton, 2);
            ItemTemplateButtonsColorPriority.Add(ReopenButton, 3);
            ItemTemplateButtonsColorPriority.Add(AddCommentButton, 4);
            ItemTemplateButtonsColorPriority.Add(AddAttachmentButton, 5);
            ItemTemplateButtonsColorPriority.Add(WithdrawButton, 6);
        }
    }
}
