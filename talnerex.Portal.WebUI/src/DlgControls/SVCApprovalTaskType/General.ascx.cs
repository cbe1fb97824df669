/*
 * Adds a Decision column to the bookings grid each time that grid raises Load. The column is a
 * subquery that maps a numeric decision to the display string of
 * SVCServiceBookingPickupApprovalStatus, and the number depends on the task's State and on the
 * bookings listed in ApprovedBookings.
 */
namespace talnerex.Portal.WebUI.DlgControls.SVCApprovalTaskType
{
	using System;
	using System.Text;

	using talnerex.SPS.DataLayer;
	using talnerex.SPS.DataLayer.DataReader;
	using talnerex.SPS.Utility;
	using talnerex.SPS.WebUI.Components.Controls.Dialogs;

	public class General : PropertyDialogUserControlEx
	{
		protected talnerex.SPS.WebUI.Components.Controls.BoundControls.SpsObjectGridEx SVCApprovalTaskClassBaseBookings;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// Add event hanler to add static column.
			this.SVCApprovalTaskClassBaseBookings.Load += this.SVCApprovalTaskClassBaseBookings_Load;
		}

		private void SVCApprovalTaskClassBaseBookings_Load(object sender, EventArgs e)
		{
			// Add decision column.
			int approvalState = (int)this.DataObject[Consts.ClassNameSPSCommonClassBase]["State"];

			var additionalExpression = new StringBuilder();

			additionalExpression.Append($@"SUBQUERY(SVCServiceBookingPickupApprovalStatus As A, A.DisplayString, A.Value = ");

			// Only a pending task decides per row: bookings in ApprovedBookings get Approved and
			// all others Rejected. With no approved bookings the condition becomes 1 = 2, so every
			// row shows Rejected. Any other state shows Undefined for all rows.
			if (approvalState == ((int)HardcodedBookingState.PendingApproval))
			{
				var relatedBookings = this.DataObject.Related["SVCApprovalTaskClassBase", "ApprovedBookings"].GetRef();
				additionalExpression.AppendFormat(
					@"(CASE WHEN {0} THEN {1} ELSE {2} END)",
					relatedBookings.Count > 0 ? AsqlHelper.BuildInCondition<Guid>("base.ID", relatedBookings) : "1 = 2",
					((int)Approval.Approved), ((int)Approval.Rejected));
			}
			else
			{
				additionalExpression.Append(((int)Approval.Undefined));
			}

			additionalExpression.Append(")");

			string queryColumn = string.Empty;
			this.SVCApprovalTaskClassBaseBookings.ObjectGrid.AddColumn(this.GetPageString("Column.Decision"), "Decision", "75px", false, additionalExpression.ToString(), ref queryColumn);
		}
	}
}
