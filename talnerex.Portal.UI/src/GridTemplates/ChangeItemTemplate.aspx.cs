/*
 * Renders one row of a change-request list, turning the bound row's ticket number, subject, state
 * and dates into display strings. Declined changes (ChangeState.StrDelined) are treated specially
 * throughout. Their state text gains the reason, the date shown switches from the solution
 * deadline to the closing date, and the edit-type buttons are hidden. InitTemplateButtons decides
 * whether the current user may act on the change and binds the details link and the withdraw,
 * comment and attachment scripts to the change ID.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.GridTemplates;
using talnerex.Portal.UI.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.Portal.UI.GridTemplates
{
    public class ChangeItemTemplate : BaseGridTemplate
    {
        public HtmlTable MainTable;
        public PortalButton WithdrawButton;
        public PortalButton DetailsButton;
        public PortalButton btnAddAttachments;
        public PortalButton btnAddComment;
        public HtmlTableCell ButtonsContainerControl;
        public override HtmlTable MainTableControl { get { return MainTable; } }
        public override Control ButtonsContainer { get { return ButtonsContainerControl; } }
        protected string ChangeString
        {
            get
            {
                return GetPageString("Change");
            }
        }

        protected string ChangeIDTitle
        {
            get
            {
                // Shown as "<TicketNumber> - <Subject>".
                return string.Format("{0} - {1}", GetValue("TicketNumber"), GetValue("Subject"));
            }
        }

        protected string StateString
        {
            get
            {
                var stateString = GetValue("StateString");
                var state = GetValue<ChangeState>("State");

                if (state == ChangeState.StrDelined)
                {
                    return string.Format("{0}, {1}", stateString, GetValue("Reason"));
                }

                return stateString;
            }
        }

        protected string CloseOrSolvedUntilLabel
        {
            get
            {
                // Label and date use the same state test, so the label always matches the date
                // printed beside it: Closed with ClosedDate for declined changes, SolvedUntil with
                // SolutionPoint otherwise.
                var state = GetValue<ChangeState>("State");

                return state == ChangeState.StrDelined ? GetPageString("Closed") : GetPageString("SolvedUntil");
            }
        }

        protected string CloseOrSolvedUntilDate
        {
            get
            {
                var state = GetValue<ChangeState>("State");
                var closedOrSolvedDate = state == ChangeState.StrDelined ? GetLocalDateValue("ClosedDate") : GetLocalDateValue("SolutionPoint");

                // A DateTime.MinValue result is shown as empty text rather than as a date.
                return closedOrSolvedDate == DateTime.MinValue ? string.Empty : closedOrSolvedDate.ToString();
            }
        }

        protected virtual string ChangeRequestUrl
        {
            get
            {
                return ResolveUrl("~/Portal/Pages/Support/EditChange.aspx");
            }
        }

        protected virtual string ChangeDetailsUrl
        {
            get
            {
                return ResolveUrl("~/Portal/Pages/Support/ChangeDetails.aspx");
            }
        }

        /// <summary>
        /// Builds "&lt;page&gt;?ChangeID=&lt;id&gt;" and appends "&amp;TabulatorId=&lt;tab&gt;"
        /// only when the hosting BasePage supplies a non-empty tab. It returns an empty string when
        /// the row has no change ID, which leaves the details button without a target.
        /// </summary>
        private string GetChangeUrl(string pageUrl)
        {
            BasePage basePage = Page as BasePage;
            Guid tabulatorId = basePage != null ? basePage.TabulatorId : Guid.Empty;
            string changeDetailsUrl = string.Empty;
            Guid changeID = GetValue<Guid>("Expression-ObjectID");
            if (changeID != Guid.Empty)
            {
                changeDetailsUrl = string.Format("{0}?ChangeID={1}", pageUrl, changeID);
                if (tabulatorId != Guid.Empty)
                {
                    changeDetailsUrl += string.Format("&TabulatorId={0}", tabulatorId);
                }
            }

            return changeDetailsUrl;
        }

        protected override void InitTemplateButtons()
        {
            BasePage basePage = Page as BasePage;
            // On the change-overview tab of the management area any viewer gets the edit-type
            // buttons; elsewhere only the change's initiator does.
            bool isManagementArea = basePage != null && basePage.TabulatorId == Constants.TabulatorId_ManagementArea_ChangeOverview;
            ChangeState changeState = GetValue<ChangeState>("State");
            Guid changeInititator = GetValue<Guid>("Initiator");
            Guid changeId = GetValue<Guid>("Expression-ObjectID");
            bool showEditButton = isManagementArea || CurrentUserID == changeInititator;


            DetailsButton.NavigateUrl = GetChangeUrl(ChangeDetailsUrl);
            // Withdraw, add-attachment and add-comment share one rule: an allowed viewer and a
            // change that is not declined.
            WithdrawButton.Visible = showEditButton && changeState != ChangeState.StrDelined;
            WithdrawButton.OnClientClick = string.Format("WithdrawChange('{0}');", changeId);
            btnAddAttachments.Visible = showEditButton && changeState != ChangeState.StrDelined;
            // The upload script is built by SupportHelper for this change ID with the
            // change-request ticket type.
            btnAddAttachments.OnClientClick = SupportHelper.GetTicketUploadAttachementScript(changeId, SVMConst.ChangeRequestTypeId);
            btnAddComment.Visible = showEditButton && changeState != ChangeState.StrDelined;
            btnAddComment.OnClientClick = string.Format("AddCommentChange('{0}');", changeId);

            // Details ranks first and withdraw last in the button colour priority.
            ItemTemplateButtonsColorPriority.Add(DetailsButton, 1);
            ItemTemplateButtonsColorPriority.Add(btnAddComment, 2);
            ItemTemplateButtonsColorPriority.Add(btnAddAttachments, 3);
            ItemTemplateButtonsColorPriority.Add(WithdrawButton, 4);
        }
    }
}
