/*
 * Final preview page. It lists every booking chosen on earlier pages, both install and uninstall,
 * and on Finish submits them for creation. Because ShowOnlySelectedBookings is true, every row
 * shows as selected and the pager counts only the selected bookings.
 */
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.WebUI.Components.Controls.Grids;

namespace talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings
{
	public class ServiceBookingsList : DetectDemandGridControl
	{
		protected MissingBookingsGrid BookingsGrid;

		#region Properties
		protected override BasicGrid Grid
		{
			get { return BookingsGrid; }
		}

		protected override bool ShowOnlySelectedBookings
		{
			get { return true; }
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
			// Left empty, so a checkbox change handled by the base class on this page does not
			// alter the selections held in CustomData.
			set { }
		}
		#endregion

		#region Overrides
		public override bool OnFinish()
		{
			CreateMissingBookingsFromSelected();
			return base.OnFinish();
		}
		#endregion
	}
}
