/*
 * Grid used by the booking pages. It counts rows from TotalRows for custom paging and keeps its
 * selected-row collection in session state instead of view state, storing only a session ID in
 * view state slot 8.
 */
using System;

using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Grids;

namespace talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings
{
	public class MissingBookingsGrid : BasicGrid
	{
		#region Properties
		/// <summary>
		/// Replacing the underscores in ClientID gives each grid instance its own key.
		/// </summary>
		private string SelectedMissingBookingsRowsKey { get { return "MissingBookingsGrid" + ClientID.Replace("_", "x") + "SelectedRows"; } }
		private Guid _recordSessionId = Guid.Empty;
		#endregion

		#region Methods
		protected override int CalculateCount()
		{
			// The grid is bound to one page only, so the count comes from the total set by the
			// page control.
			return TotalRows;
		}

		protected override void OnPreRender(EventArgs e)
		{
			var columnSelect = Bands[0].Columns.FromKey("Selected");
			if (columnSelect != null && !columnSelect.Hidden)
			{
				columnSelect.SortIndicator = SortIndicator.Disabled;
			}
			base.OnPreRender(e);
		}

		protected override void LoadViewState(object state)
		{
			base.LoadViewState(state);
			var baseState = (object[])state;
			// Runs after the base load, so the empty collection restored from view state is
			// replaced by the one kept in session.
			_recordSessionId = (Guid)baseState[8];
			SelectedRows = SessionDataContainerHelper.GetSessionData<RecordCollection>(_recordSessionId, SelectedMissingBookingsRowsKey);
		}

		protected override object SaveViewState()
		{
			return SaveState(base.SaveViewState());
		}

		private object[] SaveState(object baseSaveObject)
		{
			var baseSave = (object[])baseSaveObject;
			// The session ID is created once and kept in slot 8, so later postbacks overwrite the
			// same session entry.
			if (_recordSessionId == Guid.Empty)
				_recordSessionId = SequentialGuid.NewSqlGuid();
			var recordSessionId = _recordSessionId;
			// Slot 5 of the base state holds the selected rows; they move to session, and the
			// returned state carries an empty collection in their place.
			SessionDataContainerHelper.SetSessionData(recordSessionId, SelectedMissingBookingsRowsKey, baseSave[5] as RecordCollection);
			return new object[] { baseSave[0], baseSave[1], baseSave[2], baseSave[3], baseSave[4], new RecordCollection(), baseSave[6], baseSave[7], recordSessionId };
		}
		#endregion
	}
}
