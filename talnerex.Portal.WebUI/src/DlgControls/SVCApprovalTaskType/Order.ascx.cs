/*
 * On the first request, reads the order that the approval task references and copies its state,
 * submission date, requestor, recipient, cost center and reason into the tab's controls. A
 * view-state flag stops the query and the copying from repeating on postbacks, where the controls
 * keep the values they already hold.
 */
namespace talnerex.Portal.WebUI.DlgControls.SVCApprovalTaskType
{
	using System;
	using System.Web.UI.WebControls;

	using talnerex.Portal.Common.DataContracts;
	using talnerex.Portal.WebUI.Controls;
	using talnerex.SPS.DataLayer;
	using talnerex.SPS.DataLayer.DataReader;
	using talnerex.SPS.Utility;
	using talnerex.SPS.WebUI.Components.Controls.BoundControls;
	using talnerex.SPS.WebUI.Components.Controls.DatePicker;
	using talnerex.SPS.WebUI.Components.Controls.Dialogs;

	public class Order : PropertyDialogUserControlEx
	{
		protected SPSDropDown StatusList;
		protected DatePicker Submitted;
		protected TextBoxLink RequestorLink;
		protected TextBoxLink RecipientLink;
		protected TextBoxLink CostCenterLink;
		protected TextBox Comment;

		#region Properties
		/// <summary>
		/// Reads false when nothing has been stored yet, so the first request loads the order.
		/// </summary>
		private bool IsPageLoaded
		{
			get
			{
				object value = this.ViewState["IsPageLoaded"];
				return value != null ? ((bool)value) : false;
			}
			set { this.ViewState["IsPageLoaded"] = value; }
		}
		#endregion Properties

		protected override void OnLoad(EventArgs e)
		{
			if (!this.IsPageLoaded)
			{
				// A task without an order leaves every control as it is but is still marked as
				// loaded.
				if (this.DataObject[PortalConsts.ClassNameSVCApprovalTaskClassBase]["Order"] != DBNull.Value)
				{
					// Query the order to get all relevant information.
					var objectsRequest = new FragmentRequestBase(PortalConsts.ClassNameSPSSelfServiceOrderItemClassBase,
										     ColumnSelectOption.SpecifiedColumnsIncludeDefaultAndSecurityColumn,
										     "T(SPSCommonClassBase).State as State, SubmittedDate, Requestor, RequestFor, ICACostCenter, Reason")
										     {
											     Where = $@"ID = '{this.DataObject[PortalConsts.ClassNameSVCApprovalTaskClassBase]["Order"]}'",
											     SuppressSecurityColumns = true,
											     SuppressTypeIDHelperColumn = true
										     };
					objectsRequest.Load();

					// The query filters by the order's ID, so one row is expected; an empty result
					// makes Rows[0] throw.
					var row = objectsRequest.DataSet.Tables[objectsRequest.SelectTableName].Rows[0];

					// The items must exist before SelectedValue is set so that the state value can
					// match an entry.
					this.StatusList.LoadItems();

					this.StatusList.SelectedValue = row["State"].ToString();

					// A null SubmittedDate arrives as DBNull and leaves the date empty.
					this.Submitted.SelectedDate = row["SubmittedDate"] as DateTime?;
					this.RequestorLink.ReferencedFragmentID = ConvertHelper.ParseGuid(row["Requestor"], Guid.Empty);
					this.RecipientLink.ReferencedFragmentID = ConvertHelper.ParseGuid(row["RequestFor"], Guid.Empty);
					this.CostCenterLink.ReferencedFragmentID = ConvertHelper.ParseGuid(row["ICACostCenter"], Guid.Empty);

					this.Comment.Text = row["Reason"].ToString();
				}

				this.IsPageLoaded = true;
			}
			base.OnLoad(e);
		}
	}
}
