/*
 * Grid page listing the detected install bookings from AllMissingBookings, with one checkbox per
 * row. Toggling a box updates SelectedMissingBookings through the base class cell handler.
 * Validation lets the wizard move on only when something is selected.
 */
using talnerex.SPS.Contracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings
{
	public class ConsumersList : DetectDemandGridControl
	{
		protected MissingBookingsGrid CustomersGrid;

		#region Properties
		public override bool RequiresDataContext
		{
			get { return true; }
		}

		protected override BasicGrid Grid
		{
			get { return CustomersGrid; }
		}

		protected override bool ShowOnlySelectedBookings
		{
			get { return false; }
		}

		protected override MissingBookingInfo[] AllBookings
		{
			get { return CustomData.AllMissingBookings; }
		}

		protected override MissingBookingInfo[] SelectedBookings
		{
			get { return CustomData.SelectedMissingBookings; }
			set { CustomData.SelectedMissingBookings = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Passes when at least one booking is selected in either list. For example, 0 selected
		/// install bookings and 2 selected uninstall bookings is valid. With both lists null or
		/// empty, an alert is registered and false is returned.
		/// </summary>
		public override bool ValidatePageData()
		{
			var hasObsoleteBookings = CustomData.SelectedObsoleteBookings != null && CustomData.SelectedObsoleteBookings.Length > 0;
			var hasMissingBookings = CustomData.SelectedMissingBookings != null && CustomData.SelectedMissingBookings.Length > 0;
			if (!hasObsoleteBookings && !hasMissingBookings)
			{
				RegisterStartupAlert(GetPageString("Error.InputTitle"), GetPageString("Error.SelectEntriesToCreateBooking"));
				return false;
			}
			return true;
		}
		#endregion
	}
}
