/*
 * Grid page listing the detected uninstall bookings with checkboxes; the base class handler writes
 * checkbox changes to SelectedObsoleteBookings.
 */
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.WebUI.Components.Controls.Grids;

namespace talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings
{
	public class ObsoleteBookingList : DetectDemandGridControl
	{
		protected MissingBookingsGrid ObsoleteBookingsGrid;

		#region Properties
		protected override BasicGrid Grid
		{
			get { return ObsoleteBookingsGrid; }
		}

		protected override bool ShowOnlySelectedBookings
		{
			// All obsolete bookings are listed, with checkboxes showing which ones are selected.
			get { return false; }
		}

		protected override MissingBookingInfo[] AllBookings
		{
			get { return CustomData.AllObsoleteBookings; }
		}

		protected override MissingBookingInfo[] SelectedBookings
		{
			get { return CustomData.SelectedObsoleteBookings; }
			set { CustomData.SelectedObsoleteBookings = value; }
		}
		#endregion
	}
}
