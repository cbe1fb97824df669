/*
 * Hides the add and remove buttons of the approval tasks grid. Just before rendering, it rewrites
 * the column whose data expression is the Reason display string so that it shows a decision
 * instead. Doing this in PreRender means the grid's query columns and their column infos already
 * exist when the search runs.
 */
using System;

namespace talnerex.Portal.WebUI.DlgControls.SVCServiceBookingType
{
	using Infragistics.WebUI.UltraWebGrid;

	using talnerex.SPS.DataLayer;
	using talnerex.SPS.DataLayer.DataReader;
	using talnerex.SPS.WebUI.Components.Controls.BoundControls;
	using talnerex.SPS.WebUI.Components.Controls.Dialogs;

	public class Approvals : PropertyDialogUserControlEx
	{

		protected SpsObjectGridEx SVCServiceBookingClassBaseApprovalTasks;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// Add pre render event handler to add static columns after query columns.
			this.SVCServiceBookingClassBaseApprovalTasks.PreRender += this.OnSVCServiceBookingClassBaseApprovalTasksPreRender;
		}

		private void OnSVCServiceBookingClassBaseApprovalTasksPreRender(object sender, EventArgs e)
		{
			// Search in columns for needed information.
			foreach (UltraGridColumn gridColumn in this.SVCServiceBookingClassBaseApprovalTasks.Columns)
			{
				if (this.SVCServiceBookingClassBaseApprovalTasks.ObjectGrid.FragmentGridColumnInfos.ContainsKey(gridColumn.Key))
				{
					var columnInfo = (FragmentGridColumnInfo)this.SVCServiceBookingClassBaseApprovalTasks.ObjectGrid.FragmentGridColumnInfos[gridColumn.Key];

					// The match ignores case, and only the first matching column changes because
					// the loop breaks. Per row, the new expression yields 0 when the row's state
					// is not PendingApproval. It yields 1 when a relation row has this dialog's
					// object as ApprovedByTasks and the row as ApprovedBookings, and 2 otherwise.
					// It then shows the matching display string.
					if (columnInfo.DataExpression != null
						&& string.Compare(columnInfo.DataExpression, "T(SPSCommonClassBase).Reason.DisplayString", StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						// Update column expression to contain the decision value.
						columnInfo.DataExpression = string.Format("SUBQUERY(SVCServiceBookingPickupApprovalStatus As A, A.DisplayString, A.Value = (CASE WHEN base.T(SPSCommonClassBase).State <> {0} THEN  0 WHEN EXISTS(SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase0] As AB, AB.ID,  AB.ApprovedByTasks.[Expression-ObjectID] = '{1}' AND AB.ApprovedBookings = base.ID)) THEN 1 ELSE 2 END))",
							((int)HardcodedBookingState.PendingApproval), this.DataObject.ObjectID);
						break;
					}
				}
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			this.SVCServiceBookingClassBaseApprovalTasks.ShowAddButton = false;
			this.SVCServiceBookingClassBaseApprovalTasks.ShowRemoveButton = false;
			base.OnLoad(e);
		}
	}
}
