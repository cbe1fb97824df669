/*
 * Shared base for the wizard's booking grid pages: it loads detected bookings once, binds one page
 * of them to the grid and tracks which ones the user checked. On wizard load it asks the booking
 * service for the chosen service's bookings and splits them into install and uninstall lists in
 * CustomData. Subclasses pick, through the abstract members, which lists a page shows and edits.
 * Each pre-render sets captions, paging, the bound rows and the saved sort order, and
 * CollectPageData stores the sort order in session state for the next render.
 */
using System;
using System.Linq;

using talnerex.Portal.Common.Components;
using talnerex.SPS.Contracts.Portal;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.WebUI.Resources;

using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.Portal.Client;

namespace talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings
{
	public abstract class DetectDemandGridControl : WizardDataPageControl<DetectServiceUsageInfo>
	{
		private static readonly Type _type = typeof(DetectDemandGridControl);
		private static readonly ResHelper Res = GRM.GetHelper(_type);

		#region Abstract members
		/// <summary>
		/// A subclass may return null, in which case init, pre-render and data collection skip all
		/// grid work.
		/// </summary>
		protected abstract BasicGrid Grid { get; }
		/// <summary>
		/// When true, the grid shows only SelectedBookings, all marked selected. When false, it
		/// shows AllBookings with checkboxes that reflect SelectedBookings.
		/// </summary>
		protected abstract bool ShowOnlySelectedBookings { get; }
		protected abstract MissingBookingInfo[] AllBookings { get; }
		protected abstract MissingBookingInfo[] SelectedBookings { get; set; }
		#endregion

		#region Properties
		protected DetectServiceUsageInfo CustomData
		{
			get { return UserData.CustomData; }
		}

		private Guid SortingSessionID
		{
			// Created on first access and stored in CustomData, so later requests that see the
			// same CustomData reuse the same session entry.
			get { return UserData.CustomData.SortingSessionID ?? (UserData.CustomData.SortingSessionID = SequentialGuid.NewSqlGuid()).Value; }
		}

		private string SortingSessionKey
		{
			// The key is the same for every subclass, so pages sharing CustomData read and write
			// one sort-order entry.
			get { return "DemandDetect0Grid0Sorting"; }
		}
		#endregion

		#region Event handling
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (Grid != null)
			{
				Grid.UpdateCellBatch += CustomersGridUpdateCellBatch;
			}
		}
		#endregion

		#region Overrides
		protected override void OnWizardLoad()
		{
			base.OnWizardLoad();

			// Without a service ID nothing is loaded, and the booking arrays stay null.
			if (UserData.CustomData.ServiceObjectID.HasValue)
			{
				LoadBookings(UserData.CustomData.ServiceObjectID.Value);
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			if (Grid != null)
			{
				// Order matters: InitGridPager sets PageSize and the total that InitDataSource
				// then uses to cut out the current page.
				FillGridColumnTitles(Grid);
				InitGridPager(Grid, AllBookings, SelectedBookings, ShowOnlySelectedBookings);
				InitDataSource(Grid, CustomData, AllBookings, SelectedBookings, ShowOnlySelectedBookings);
				// Null when nothing was saved yet, which leaves the grid's sorting as it is.
				var sortingKeys = SessionDataContainerHelper.GetSessionData<string[]>(SortingSessionID, SortingSessionKey);
				SetSortingKeys(Grid.Bands[0], sortingKeys);
			}
			base.OnPreRender(e);
		}

		public override void CollectPageData()
		{
			base.CollectPageData();

			if (Grid != null)
			{
				SessionDataContainerHelper.SetSessionData(SortingSessionID, SortingSessionKey, GetSortingKeys(Grid.Bands[0]));
			}
		}
		#endregion

		protected void CreateMissingBookingsFromSelected()
		{
			if (SelectedBookings.Length > 0)
			{
				PortalServices.GetBookingService().CreateMissingBookingsManually(SelectedBookings);
			}
		}

		/// <summary>
		/// Returns a new array with first's elements followed by second's; the booking objects
		/// themselves are shared, not copied.
		/// </summary>
		protected static T[] ConcatArrays<T>(T[] first, T[] second)
		{
			return first.Concat(second).ToArray();
		}

		private void LoadBookings(Guid serviceObjectId)
		{
			// Detection runs only once; after that, later loads keep the existing lists and the
			// user's selections.
			if (CustomData.AllMissingBookings == null && CustomData.AllObsoleteBookings == null)
			{
				var allMissingBookings = PortalServices.GetBookingService().ManuallyDetectMissingBookingsForService(serviceObjectId);
				var addingBookings = new System.Collections.Generic.List<MissingBookingInfo>();
				var removingBookings = new System.Collections.Generic.List<MissingBookingInfo>();
				foreach (var booking in allMissingBookings)
				{
					if (booking.IsUninstallation)
						removingBookings.Add(booking);
					else
						addingBookings.Add(booking);
				}

				CustomData.AllMissingBookings = addingBookings.ToArray();
				// Every detected booking starts selected. Separate arrays are made so that later
				// selection changes leave the full lists intact.
				CustomData.SelectedMissingBookings = addingBookings.ToArray();
				CustomData.AllObsoleteBookings = removingBookings.ToArray();
				CustomData.SelectedObsoleteBookings = removingBookings.ToArray();
			}
		}

		private void CustomersGridUpdateCellBatch(object sender, CellEventArgs e)
		{
			var grid = sender as BasicGrid;
			// Only edits in the "Selected" checkbox column are handled; an unparsable "Id" cell
			// gives Guid.Empty, and the update is skipped.
			if (grid != null && e.Cell.Column != null && e.Cell.Column.Key == "Selected")
			{
				var missingBookingId = ConvertHelper.ParseGuid(e.Cell.Row.Cells.FromKey("Id").Value, Guid.Empty);
				if (missingBookingId != Guid.Empty)
				{
					var selected = ConvertHelper.ParseBool(e.Cell.Row.Cells.FromKey("Selected").Value, false);
					var all = AllBookings;
					var selectedList = new System.Collections.Generic.List<MissingBookingInfo>(SelectedBookings);
					// Checked: the booking is looked up in AllBookings by Id, added to the
					// selection once and recorded in SelectedRows. Unchecked: it is removed from
					// both if present.
					if (selected)
					{
						var newMissingBooking = Array.Find(all, missingBooking => missingBooking.Id == missingBookingId);
						if (!selectedList.Contains(newMissingBooking))
						{
							selectedList.Add(newMissingBooking);
						}
						grid.SelectedRows[newMissingBooking.Id] = newMissingBooking;
					}
					else
					{
						var existingMissingBooking = selectedList.Find(missingBooking => missingBooking.Id == missingBookingId);
						if (existingMissingBooking != null)
						{
							selectedList.Remove(existingMissingBooking);
							if (grid.SelectedRows.Contains(existingMissingBooking.Id))
							{
								grid.SelectedRows.Remove(existingMissingBooking.Id);
							}
						}
					}
					// The whole selection is written back as a new array, so the subclass setter
					// decides which CustomData list receives it.
					SelectedBookings = selectedList.ToArray();
				}
			}
		}

		private static void FillGridColumnTitles(BasicGrid grid)
		{
			if (grid == null)
			{
				throw new ArgumentNullException("grid");
			}

			var columns = grid.Columns;
			foreach (UltraGridColumn column in columns)
			{
				if (!column.Hidden)
				{
					var colKey = column.Key;
					// Captions come from resources keyed "Columns." plus the column key. A result
					// starting with "[?:" leaves the designed caption unchanged.
					var title = Res.GetTypeString("Columns." + colKey);
					if (!title.StartsWith("[?:", StringComparison.InvariantCultureIgnoreCase))
					{
						column.Header.Caption = title;
					}
				}
			}
		}

		private static void InitGridPager(BasicGrid grid, MissingBookingInfo[] allMissingBookings, MissingBookingInfo[] selectedMissingBookings, bool showOnlySelected)
		{
			var totalRows = 0;
			// The row count follows what is shown: the selected count in selected-only mode,
			// otherwise the full count. A null array counts as 0.
			if (showOnlySelected)
			{
				if (selectedMissingBookings != null)
				{
					totalRows = selectedMissingBookings.Length;
					foreach (var missingBooking in selectedMissingBookings)
					{
						grid.SelectedRows[missingBooking.Id] = missingBooking;
					}
				}
			}
			else
			{
				if (allMissingBookings != null)
				{
					totalRows = allMissingBookings.Length;
				}
			}

			var gridPageSize = SPS.Config.Provider.Settings.GetInt("talnerex.SPS.Console-gridPageSize", 15);
			grid.DisplayLayout.Pager.AllowPaging = true;
			// With custom paging the grid holds one page of rows, so the page count is computed
			// here. For example, 40 rows at 15 per page gives ceil(40/15) = 3.
			grid.DisplayLayout.Pager.AllowCustomPaging = true;
			grid.TotalRows = totalRows;
			grid.DisplayLayout.Pager.PageSize = gridPageSize;
			grid.DisplayLayout.Pager.PageCount = (int)Math.Ceiling((double)totalRows / (double)gridPageSize);
		}

		private static void InitDataSource(BasicGrid grid, DetectServiceUsageInfo customData, MissingBookingInfo[] allMissingBookings, MissingBookingInfo[] selectedMissingBookings, bool showOnlySelected)
		{
			var sourceList = new System.Collections.Generic.List<MissingBookingInfo>();
			if (showOnlySelected)
			{
				if (selectedMissingBookings != null)
				{
					sourceList = new System.Collections.Generic.List<MissingBookingInfo>(selectedMissingBookings);
				}
			}
			else
			{
				if (allMissingBookings != null)
				{
					sourceList = new System.Collections.Generic.List<MissingBookingInfo>(allMissingBookings);
				}
			}
			// CurrentPageIndex is 1-based. With 40 rows and a page size of 15, page 2 starts at 15
			// and takes min(15, 25) = 15 rows; page 3 starts at 30 and takes min(15, 10) = 10
			// rows.
			var gridPageStart = (grid.DisplayLayout.Pager.CurrentPageIndex - 1) * grid.DisplayLayout.Pager.PageSize;
			var gridPageItemCount = Math.Min(grid.DisplayLayout.Pager.PageSize, sourceList.Count - gridPageStart);
			var displayedBookings = sourceList.GetRange(gridPageStart, gridPageItemCount);

			grid.Rows.Clear();
			grid.DataSource = GetDataSource(displayedBookings.ToArray(), customData, selectedMissingBookings, showOnlySelected);
			grid.DataBind();

			if (selectedMissingBookings != null)
			{
				// SelectedRows receives every selected booking, including those not on the current
				// page.
				foreach (var missingBooking in selectedMissingBookings)
				{
					grid.SelectedRows[missingBooking.Id] = missingBooking;
				}
			}
			grid.SelectAllMode = SelectMode.None;
			grid.SelectAllStatus = false;
		}

		/// <summary>
		/// Builds display rows that combine booking data with service values from CustomData. The
		/// result is empty when customData is null or no bookings are displayed.
		/// </summary>
		private static DetectMissingBookingInfo[] GetDataSource(MissingBookingInfo[] displayedBookings, DetectServiceUsageInfo customData, MissingBookingInfo[] selectedMissingBookings, bool showOnlySelected)
		{
			var dataSource = new System.Collections.Generic.List<DetectMissingBookingInfo>();

			if (customData != null)
			{
				if (displayedBookings != null && displayedBookings.Length > 0)
				{
					// The accounting label is looked up once per call, by the service's accounting
					// status value, and is used for every row.
					string accounting = PickupBroker.Instance.GetPickupValueString("SVCServiceBookingPickupAccountingStatus", "DisplayString", "Value", (int)customData.ServiceAccounting);
					var localSelectedMissingBookings = new System.Collections.Generic.List<MissingBookingInfo>();
					if (!showOnlySelected && selectedMissingBookings != null)
					{
						localSelectedMissingBookings.AddRange(selectedMissingBookings);
					}
					foreach (var missingBookingInfo in displayedBookings)
					{
						var selected = showOnlySelected ? true : localSelectedMissingBookings.Contains(missingBookingInfo);
						DetectMissingBookingInfo displayItem = new DetectMissingBookingInfo(missingBookingInfo.Id)
						{
							Selected = selected,
							CostCenterId = missingBookingInfo.CostCenterId,
							CostCenterName = missingBookingInfo.CostCenterName,
							InstanceId = missingBookingInfo.InstanceId,
							InstanceName = missingBookingInfo.InstanceName,
							RecipientId = missingBookingInfo.RecipientId,
							RecipientName = missingBookingInfo.RecipientName,
							ServiceId = missingBookingInfo.ServiceId,
							TargetId = missingBookingInfo.TargetId,
							TargetName = missingBookingInfo.TargetName,
							ServiceArticleId = customData.ServiceArticleId,
							ServiceName = customData.ServiceName,
							Accounted = accounting,
							BookingType = Res.GetTypeString(missingBookingInfo.IsUninstallation ? "UninstallType" : "InstallType"),
						};
						// With a catalog, the currency, payment terms and price come from the
						// booking. Without one, the currency is the global default and the payment
						// terms come from the service.
						if (missingBookingInfo.CatalogID != Guid.Empty)
						{
							displayItem.CatalogID = missingBookingInfo.CatalogID;
							displayItem.CatalogName = missingBookingInfo.CatalogName;
							displayItem.CatalogCurrencyCode = missingBookingInfo.CatalogCurrencyCode;
							displayItem.ServicePaymentMethod = missingBookingInfo.ServicePaymentMethod;
							displayItem.ServicePaymentCycle = missingBookingInfo.ServicePaymentCycle;
							displayItem.ServicePrice = missingBookingInfo.PaymentAmount;
						}
						else
						{
							displayItem.CatalogCurrencyCode = SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
							displayItem.ServicePaymentMethod = customData.ServicePaymentMethod;
							displayItem.ServicePaymentCycle = customData.ServicePaymentCycle;
							// When the service has a custom price statement, the booking's
							// PaymentAmount is shown; otherwise the service's price is shown.
							displayItem.ServicePrice = !string.IsNullOrEmpty(customData.ServiceASQLCustomPriceStatement) ? missingBookingInfo.PaymentAmount : customData.ServicePrice;
						}
						dataSource.Add(displayItem);
					}
				}
			}

			return dataSource.ToArray();
		}

		private static string[] GetSortingKeys(UltraGridBand band)
		{
			// Each sorted column is saved as "Key~N", where N is its SortIndicator as an int, in
			// the order of SortedColumns.
			return band.SortedColumns.Cast<UltraGridColumn>().Select(col => $"{col.Key}~{(int)col.SortIndicator}").ToArray();
		}

		private static void SetSortingKeys(UltraGridBand band, string[] value)
		{
			if (value != null)
			{
				var allColumns = band.Columns;
				var sortColumns = band.SortedColumns;
				// Existing sort columns are cleared, then the saved entries are reapplied in
				// order; keys of columns not in the band are skipped.
				sortColumns.Clear();
				foreach (var item in value)
				{
					var nameIndicator = item.Split('~');
					var columnKey = nameIndicator[0];
					// If the part after "~" is not an integer, the column is sorted Ascending.
					var sortIndicator = (SortIndicator)(nameIndicator.Length > 1 & int.TryParse(nameIndicator[1], out int indicator) ? indicator : (int)SortIndicator.Ascending);
					var column = allColumns.FromKey(columnKey);
					if (column != null)
					{
						sortColumns.Add(column, true);
						column.SortIndicator = sortIndicator;
					}
				}
			}
		}
	}
}
