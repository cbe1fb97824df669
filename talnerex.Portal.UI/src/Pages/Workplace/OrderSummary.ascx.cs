/*
 * Shows the header of one order (recipient, requestor, cost center, submission date, status and
 * type) and, when an approval task is set, the approve and decline buttons and that task's
 * delegation chain. The host assigns OrderSummaryData on every request and ApprovalTaskID, which
 * is kept in ViewState. Everything is filled in during PreRender: LoadData writes the fields and
 * any decline notes, InitButtons shows or hides the approval controls, and InitDelegationRow loads
 * the task row exposed through ApprovalTaskData.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.Client.Common;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.Utility;
using talnerex.SPS.Config;
using talnerex.SPS.Security;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Contracts.Portal.DataContracts;


namespace talnerex.Portal.UI.Pages.Workplace
{
	public partial class OrderSummary : BaseUserControl
	{
		#region members

		/// <summary>
		/// A plain field assigned through OrderSummaryData, so it is null on each new request until
		/// the host sets it again before PreRender.
		/// </summary>
		private DataTable _deliveryOrderSummaryDataTable = null;
		/// <summary>
		/// Filled only by InitDelegationRow, through the out argument of
		/// ApprovalTask.GetDelegationChain. ApprovalTaskData therefore reads null before PreRender
		/// or when no approval task is set.
		/// </summary>
		private DataRow _approvalTaskData = null;

		#endregion

		#region controls

		protected ApproveDeclineOrderPopups approveDeclineOrderPopups;

        protected System.Web.UI.HtmlControls.HtmlGenericControl recipient;
        protected System.Web.UI.HtmlControls.HtmlGenericControl requestor;
        protected System.Web.UI.HtmlControls.HtmlGenericControl costCenter;
        protected System.Web.UI.HtmlControls.HtmlGenericControl submitted;
        protected System.Web.UI.HtmlControls.HtmlGenericControl status;
        protected System.Web.UI.HtmlControls.HtmlGenericControl orderType;

        protected System.Web.UI.HtmlControls.HtmlGenericControl buttonContainer;
        protected PortalButton btnBack;
        protected PortalButton btnApprove;
        protected PortalButton btnDecline;

        protected System.Web.UI.HtmlControls.HtmlTable mainTable;
        protected System.Web.UI.HtmlControls.HtmlTableRow delegationRow;
        protected System.Web.UI.HtmlControls.HtmlGenericControl approvalStepSpan;
        protected System.Web.UI.HtmlControls.HtmlGenericControl delegationSpan;

        protected System.Web.UI.HtmlControls.HtmlTableRow DeclineCommentsSpacerTopRow;
        protected System.Web.UI.HtmlControls.HtmlTableRow DeclineCommentsTitleRow;
        protected System.Web.UI.HtmlControls.HtmlTableRow DeclineCommentsReasonRow;
        protected System.Web.UI.HtmlControls.HtmlTableCell DeclineCommentsTitleCell;
        protected System.Web.UI.HtmlControls.HtmlTableCell DeclineCommentsReasonCell;
        protected System.Web.UI.WebControls.Literal DeclineCommentsReasonCellText;
	
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        public DataTable OrderSummaryData
        {
            get { return _deliveryOrderSummaryDataTable; }
            set { _deliveryOrderSummaryDataTable = value; }
        }

        public Guid ApprovalTaskID
        {
			get
			{
				// Kept in ViewState so the task survives postbacks. A missing or non-Guid entry
				// reads as Guid.Empty, which hides the approval controls.
				object tempID = ViewState["ApprovalTaskID"];
				return (tempID is Guid ? (Guid)tempID : Guid.Empty);
			}
			set
			{
				ViewState["ApprovalTaskID"] = value;
			}
		}

		public ApproveDeclineOrderPopups ApproveDeclinePopups
		{
			get
			{
				return approveDeclineOrderPopups;
			}
		}

		public override System.Web.UI.Control ButtonsContainer
		{
			get
			{
				return buttonContainer;
			}
		}

		public override PortalButton BackButton
		{
			get
			{
				return btnBack;
			}
		}

		public DataRow ApprovalTaskData
		{
			get
			{
				return _approvalTaskData;
			}
		}

		#endregion

		#region page events

		/// <summary>
		/// Filling happens here, after the host has had Load and event handling to set
		/// OrderSummaryData and ApprovalTaskID. ApprovalTaskData is only available once
		/// InitDelegationRow has run in this override.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
			LoadData();
			InitButtons();
			InitDelegationRow();
		}

        #endregion

        #region helpers

        private void InitButtons()
        {
			// Approve, Decline and the delegation row appear only when an approval task is set,
			// and Back is not touched. For example, with ApprovalTaskID equal to Guid.Empty, only
			// Back remains.
			bool visible = ApprovalTaskID != Guid.Empty;
			btnDecline.Visible = btnApprove.Visible = delegationRow.Visible = visible;

			// Priorities 1, 2 and 3 rank Approve, Decline and Back for ButtonsHelper, which
			// colours one of them as the main action.
			Dictionary<PortalButton, int> priorityDictionary = new Dictionary<PortalButton, int>();
								priorityDictionary.Add(btnApprove, 1);
								priorityDictionary.Add(btnDecline, 2);
								priorityDictionary.Add(btnBack, 3);
			ButtonsHelper.ColorButtonWithHighestPriority(priorityDictionary);
		}

        private void LoadData()
		{
			// Fields are filled only when exactly one summary row is present. A null table, zero
			// rows or several rows leave every field at its markup value.
			if (_deliveryOrderSummaryDataTable != null && _deliveryOrderSummaryDataTable.Rows.Count == 1)
			{
				DataRow drow = _deliveryOrderSummaryDataTable.Rows[0];
				this.recipient.InnerText = drow["Recipient"].ToString();
				this.requestor.InnerText = drow["Requestor"].ToString();
				this.costCenter.InnerText = drow["CostCenter"].ToString();
				// The submission time is converted by DataHelper.GetRowLocalDate before being
				// shown as text.
				this.submitted.InnerText = DataHelper.GetRowLocalDate(drow, "Submitted").ToString();
				this.status.InnerText = drow["Status"].ToString();
				this.orderType.InnerText = drow["Type"].ToString();

				Guid orderObjectId = DataHelper.GetRowValue<Guid>(drow, "Expression-ObjectId");
				OrderState orderState = DataHelper.GetRowValue<OrderState>(drow, "OrderState");
				int declinedBookingsCount = DataHelper.GetRowValue<int>(drow, "DeclinedBookingsCount");
				// Decline notes need a known order whose state is Declined or that has at least
				// one declined booking. For example, state Approved with DeclinedBookingsCount 0
				// shows nothing, while a count of 2 shows the title row.
				if (orderObjectId != Guid.Empty && (orderState == OrderState.Declined || declinedBookingsCount > 0))
				{
					InitDeclineComments(orderObjectId, orderState, declinedBookingsCount);
				}
			}
        }

		private void InitDelegationRow()
        {
			if (ApprovalTaskID != Guid.Empty)
			{
				string delegationChain = ApprovalTask.GetDelegationChain(ApprovalTaskID, out _approvalTaskData);
				if (_approvalTaskData != null)
				{
					approvalStepSpan.InnerHtml = _approvalTaskData["StepName"].ToString();
				}
				delegationSpan.InnerHtml = delegationChain;
			}
		}


		private void InitDeclineComments(Guid orderObjectId, OrderState orderState, int declinedBookingsCount)
		{
			// The spacer and title rows show in both cases; only a declined order also shows the
			// reason row.
			DeclineCommentsSpacerTopRow.Visible = true;
			DeclineCommentsTitleRow.Visible = true;

			if (orderState == OrderState.Declined)
			{
				DeclineCommentsReasonRow.Visible = true;
				DeclineInfo declineInfo = BookingsHelper.GetOrderDeclineInfo(orderObjectId);
				// The formatted title and the reason are written only when a reason exists. The
				// resource string takes user, step and date as placeholders 0, 1 and 2.
				if (!String.IsNullOrEmpty(declineInfo.Reason))
				{
					DeclineCommentsTitleCell.InnerText = String.Format(GetPageString("DeclineComments"), declineInfo.User, declineInfo.Step, declineInfo.Date);
					// The reason is HTML-encoded because a Literal writes its text straight into
					// the page, so markup characters in it display as text.
					DeclineCommentsReasonCellText.Text = HtmlEncoder.HtmlEncode(declineInfo.Reason);
				}
			}
			else if (declinedBookingsCount > 0)
			{
				// A partly declined order gets only this title text; the reason row is not made
				// visible here.
				DeclineCommentsTitleCell.InnerText = GetPageString("OrderHasDeclinedBookings");
			}
		}

		#endregion
	}
}
