/*
 * Summary page without a grid. It lets the user pick the accounting status for the bookings and
 * whether to preview them before finishing. Because Grid is null, the base class skips all grid
 * work. The selections from both lists are combined, both for setting the accounting status and
 * for creation on Finish.
 */
using System;
using System.Web.UI.WebControls;

using talnerex.Portal.Common.Components;
using talnerex.SPS.Contracts.Portal;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.Wizards;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings
{
	public class Summary : DetectDemandGridControl
	{
		protected DropDownList AccountingDropDown;
		protected CheckBox ShowPreviewCheckBox;

		#region Properties
		public override bool RequiresDataContext
		{
			get { return true; }
		}

		protected override BasicGrid Grid
		{
			get { return null; }
		}

		protected override bool ShowOnlySelectedBookings
		{
			get { return false; }
		}

		protected override MissingBookingInfo[] AllBookings
		{
			get { return ConcatArrays(CustomData.AllMissingBookings, CustomData.AllObsoleteBookings); }
		}

		protected override MissingBookingInfo[] SelectedBookings
		{
			get
			{
				return ConcatArrays(CustomData.SelectedMissingBookings, CustomData.SelectedObsoleteBookings);
			}
			// Left empty; this page has no grid, so nothing writes a selection.
			set { }
		}
		#endregion

		#region Overrides
		protected override void OnLoad(EventArgs e)
		{
			// Controls are set from CustomData only on the first display, and the dropdown is
			// filled only when it is empty.
			if (!IsPagePostBack)
			{
				ShowPreviewCheckBox.Checked = CustomData.ShowBookingsPreview;

				if (AccountingDropDown.Items.Count == 0)
				{
					PickupHelper.FillDropDownListFromPickupClass(AccountingDropDown, "SVCServiceBookingPickupAccountingStatus", string.Empty, "Value");
				}
				AccountingDropDown.SelectedValue = ((int)CustomData.ServiceAccounting).ToString();
			}
			base.OnLoad(e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			// With preview checked, the wizard's button command is set to Next; otherwise the
			// Finish button is shown.
			if (ShowPreviewCheckBox.Checked)
			{
				Wizard.buttonCommand = WizardControl.ButtonCommand.Next;
			}
			else
			{
				Wizard.ShowFinishButton();
			}
			base.OnPreRender(e);
		}

		public override void CollectPageData()
		{
			CustomData.ServiceAccounting = (BookingAccountingStatus)ConvertHelper.ParseInt(AccountingDropDown.SelectedValue, 0);
			// The concatenated array holds the same booking objects as CustomData, so the status
			// set here reaches both selected lists.
			foreach (var missingBookingInfo in SelectedBookings)
			{
				missingBookingInfo.AccountingStatus = CustomData.ServiceAccounting;
			}

			CustomData.ShowBookingsPreview = ShowPreviewCheckBox.Checked;
			base.CollectPageData();
		}

		public override bool OnFinish()
		{
			CreateMissingBookingsFromSelected();
			return base.OnFinish();
		}
		#endregion
	}
}
