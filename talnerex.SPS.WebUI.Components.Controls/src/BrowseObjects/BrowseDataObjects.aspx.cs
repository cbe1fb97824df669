/*
 * Lets the user pick rows from a DataTable kept in a per-dialog session container. The container
 * is addressed by the ObjectSessionID query parameter, and the entries inside it by DataKey and
 * SelectedDataKey. Page_Load reads these parameters and builds the grid in code; on the first
 * request it adds a checkbox column, one grid column per data column, and a row for each data row
 * not already in the selected list. Checking a row's box posts a batch cell update, which appends
 * the matching DataRows to the session's selected list. The postback arguments "OkPressed" and
 * "DeleteAllPressed" set flags that OnPreRender turns into a client return value and a window
 * close.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using talnerex.SPS.Utility;
using talnerex.SPS.BizLayer;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;

using Infragistics.WebUI.UltraWebGrid;


namespace talnerex.SPS.WebUI.Components.Controls.BrowseObjects
{
	public class BrowseDataObjects : DlgBase
	{
		protected System.Web.UI.WebControls.Button Select;
		protected System.Web.UI.WebControls.Button Cancel;
		protected BasicGrid LookupGrid;
		protected System.Web.UI.HtmlControls.HtmlTableCell GridCell;
		protected System.Web.UI.WebControls.TextBox Keyword;
		protected System.Web.UI.WebControls.Button Search;
		protected System.Web.UI.HtmlControls.HtmlTableRow SearchPlaceholder;
		protected System.Web.UI.WebControls.TextBox SelectedObjects;

		private string _currentKeyword;
		private Guid _objectSessionID;
		private bool _showAllColumns;
		private string _dataKey;
		private string _selectedDataKey;
		private string _columnID;
		private string _displayMember;
		private bool _singleSelection;
		private List<object> _availableSelectedObjects = new List<object>();
		private bool _okPressed;
		private bool _deletePressed;

		public bool SingleSelection
		{
			get { return _singleSelection; }
			set { _singleSelection = value; }
		}

		public BrowseDataObjects()
		{
			_singleSelection = false;
			_currentKeyword = "%";
		}

		private void Page_Load(object sender, EventArgs e)
		{
			
			try
			{
				// An ObjectSessionID that is not a valid GUID leaves _objectSessionID at
				// Guid.Empty, which later skips building the grid.
				if (!string.IsNullOrEmpty(Request["ObjectSessionID"]) && ConvertHelper.IsGuid(Request["ObjectSessionID"]))
				{
					_objectSessionID = ConvertHelper.ParseGuid(Request["ObjectSessionID"], Guid.Empty);
				}

				if (!string.IsNullOrEmpty(Request["DataKey"]))
				{
					_dataKey = Request["DataKey"];
				}

				if (!string.IsNullOrEmpty(Request["SelectedDataKey"]))
				{
					_selectedDataKey = Request["SelectedDataKey"];
				}

				if (!string.IsNullOrEmpty(Request["KeyID"]))
				{
					_columnID = Request["KeyID"];
				}

				if (!string.IsNullOrEmpty(Request["ShowAllColumns"]))
				{
					// bool.Parse throws on anything but "true" or "false" (any case), and the
					// catch below turns that into an error transfer.
					_showAllColumns = bool.Parse(Request["ShowAllColumns"]);
				}

				if (!string.IsNullOrEmpty(Request["DisplayMember"]))
				{
					_displayMember = Request["DisplayMember"];
				}
			}
			catch (Exception ex)
			{
				TransferError("Error.Title.InvalidPageParameters", "Error.Source.UI", "Error.Message.BadUrl", ex);
			}

			// The grid is only built when the container ID and both session keys are present.
			if (_objectSessionID != Guid.Empty && !string.IsNullOrEmpty(_dataKey) && !string.IsNullOrEmpty(_selectedDataKey))
			{
				LookupGrid = new BasicGrid();
				LookupGrid.ID = "LookupGrid";
				LookupGrid.DisplayLayout.ViewType = ViewType.Flat;
				LookupGrid.DisplayLayout.SelectTypeRowDefault = SelectType.Single;
				LookupGrid.DisplayLayout.CellClickActionDefault = CellClickAction.RowSelect;
				LookupGrid.DisplayLayout.RowStyleDefault.BackColor = System.Drawing.Color.White;

				LookupGrid.BorderWidth = Unit.Pixel(1);
				LookupGrid.BorderColor = System.Drawing.Color.FromArgb(127, 157, 185);

				// The grid is created and added on every request, postbacks included, so that the
				// control exists in the tree.
				GridCell.Controls.Add(LookupGrid);
				SearchPlaceholder.Visible = false;

				if (!IsPostBack)
				{
					// Columns, the selected-ID list and rows are only built on the first request.
					// PrepareSelectedObjects must run before FillDataRows, which skips rows whose
					// ID is already in that list.
					LookupGrid.Bands[0].AddButtonCaption = GetPageString("Text5");
					// The band key "Search" and the column key "Selected" are what OnPreRender and
					// LookupGrid_UpdateCellBatch look up.
					LookupGrid.Bands[0].Key = "Search";
					LookupGrid.SelectAllEnable = false;

					// selection column
					UltraGridColumn checkCol = new UltraGridColumn("Selected", "", ColumnType.CheckBox, false);
					checkCol.Width = Unit.Pixel(25);
					checkCol.DataType = "Boolean";
					checkCol.BaseColumnName = "";
					checkCol.AllowUpdate = AllowUpdate.Yes;
					checkCol.SortIndicator = SortIndicator.Descending;
					LookupGrid.Bands[0].Columns.Add(checkCol);

					// data columns
					PrepareColumns();

					// selected objects
					PrepareSelectedObjects();
					
					// data rows
					FillDataRows();

					LookupGrid.DisplayLayout.ClientSideEvents.AfterCellUpdateHandler = "OnSearchAfterCellUpdate";
					LookupGrid.DisplayLayout.ClientSideEvents.DblClickHandler = "OnSearchRowDblClick";
					LookupGrid.DisplayLayout.ClientSideEvents.CellClickHandler = "OnSearchRowClick";
				}
			}

			LookupGrid.UpdateCellBatch += new UpdateCellBatchEventHandler(LookupGrid_UpdateCellBatch);
		}

		/// <summary>
		/// Only reacts to "Selected" cells set to true, with a null value treated as false.
		/// Unchecking a box removes nothing from the selected list, and nothing happens if the
		/// session has no selected list or data table.
		/// </summary>
		private void LookupGrid_UpdateCellBatch(object sender, CellEventArgs e)
		{
			if (e.Cell.Column != null && e.Cell.Column.Key == "Selected")
			{
				if (e.Cell.Value == null) e.Cell.Value = "false";
				if (string.Equals(e.Cell.Value.ToString(), "true", StringComparison.OrdinalIgnoreCase))
				{
					List<DataRow> selectedRows = GetSessionData<List<DataRow>>(_selectedDataKey);
					if (selectedRows == null) return;
					DataTable dtData = GetSessionData<DataTable>(_dataKey);
					if (dtData != null)
					{
						// Quotes are doubled for the filter's string literal, so a key O'Brien
						// becomes 'O''Brien'. Backslashes and closing brackets in the column name
						// are escaped for the bracketed name.
						string rowKey = e.Cell.Row.Key == null ? null : e.Cell.Row.Key.Replace("'", "''");
						string columnName = _columnID == null ? null : _columnID.Replace("\\", "\\\\").Replace("]", "\\]");
						// With key column ID and row key 42, the filter is [ID] = '42'; every
						// matching row is appended to the selected list.
						DataRow[] rows = dtData.Select(string.Format("[{0}] = '{1}'", columnName, rowKey));
						if (rows != null)
							foreach (DataRow r in rows)
							{
								selectedRows.Add(r);
							}
					}
				}
			}
		}

		/// <summary>
		/// Gives the visible columns equal percentage widths. With five columns and the ID column
		/// hidden, four remain at 25% each; integer division makes three columns 33% each.
		/// </summary>
		private void PrepareColumns()
		{
			DataTable dtData = GetSessionData<DataTable>(_dataKey);
			if (dtData == null) return;

			int visibleCols = 0;
			foreach (DataColumn dc in dtData.Columns)
			{
				if (_showAllColumns || string.Compare(dc.ColumnName, _columnID, StringComparison.InvariantCultureIgnoreCase) != 0)
				{
					visibleCols++;
				}
			}

			// The default of 100 avoids dividing by zero when no column counts as visible.
			int width = 100;
			if (visibleCols > 0)
			{
				width = 100 / visibleCols;
			}

			foreach (DataColumn dc in dtData.Columns)
			{
				UltraGridColumn newCol = new UltraGridColumn(dc.ColumnName, dc.Caption, ColumnType.NotSet, null);
				newCol.Width = Unit.Percentage(width);
				// when showing some columns only: hide the ID column
				if (!_showAllColumns && string.Compare(dc.ColumnName, _columnID, StringComparison.InvariantCultureIgnoreCase) == 0)
					newCol.Hidden = true;
				
				LookupGrid.Bands[0].Columns.Add(newCol);
			}
		}

		/// <summary>
		/// Collects the key values of rows already selected, skipping rows whose table lacks the
		/// key column. ToArray iterates over a copy of the session list.
		/// </summary>
		private void PrepareSelectedObjects()
		{
			_availableSelectedObjects.Clear();
			DataRow[] selectedRows = GetSessionData<List<DataRow>>(_selectedDataKey)?.ToArray();
			if (selectedRows != null)
			{
				foreach (DataRow row in selectedRows)
				{
					if (!row.Table.Columns.Contains(_columnID)) { continue; }
					_availableSelectedObjects.Add(row[_columnID]);
				}
			}
		}

		/// <summary>
		/// Each grid row is keyed by the string form of its ID value, which the batch update later
		/// uses to find the DataRow again. Grid cells are filled by matching column names.
		/// </summary>
		private void FillDataRows()
		{
			DataTable dtData = GetSessionData<DataTable>(_dataKey);
			if (dtData != null && dtData.Rows != null && dtData.Rows.Count > 0)
			{
				foreach (DataRow row in dtData.Rows)
				{
					if (!row.Table.Columns.Contains(_columnID)) { continue; }
					// List.Contains compares the boxed key values with Equals, so an ID matches
					// only when both the value and its type are equal.
					if (_availableSelectedObjects.Contains(row[_columnID])) { continue; }
					UltraGridRow newRow = new UltraGridRow();
					newRow.Key = row[_columnID].ToString();

					LookupGrid.Rows.Add(newRow, true, true);
					foreach (DataColumn column in row.Table.Columns)
					{
						UltraGridCell cellCtrl = newRow.Cells.FromKey(column.ColumnName);
						if (cellCtrl != null)
						{
							cellCtrl.Value = row[column.ColumnName];
						}
					}
				}
			}
		}

		/// <summary>
		/// Only the flags are recorded here; they are acted on in OnPreRender, after the postback
		/// events have run.
		/// </summary>
		public override void RaisePostBackEvent(string eventArgument)
		{
			if (!string.IsNullOrEmpty(eventArgument) && eventArgument == "OkPressed")
			{
				_okPressed = true;
			}

			if (!string.IsNullOrEmpty(eventArgument) && eventArgument == "DeleteAllPressed")
			{
				_deletePressed = true;
			}

			base.RaisePostBackEvent(eventArgument);
		}

		protected override void OnPreRender(EventArgs e)
		{
			if (_okPressed)
			{
				// The client receives an array string whose third entry names the action that
				// closed the dialog.
				ClientSideReturnValue = "[null,\"True\",\"ApplyFired\"]";
				RegisterWindowClose(true);
			}

			if (_deletePressed)
			{
				// Delete empties the shared selected list in the session and closes the dialog
				// only when that list exists.
				List<DataRow> selectedRows = GetSessionData<List<DataRow>>(_selectedDataKey);
				if (selectedRows != null)
				{
					selectedRows.Clear();
					ClientSideReturnValue = "[null,\"True\",\"DeleteFired\"]";
					RegisterWindowClose(true);
				}
			}

			// register java script files
			RegisterScriptFile("/SPS/Controls/BrowseObjects/BrowseDataObjects.js", false,
				new string[] { "_resLookupSelect", "_resLookupSelectList", "g_displayMember", "g_columnID" },
				new string[] { GetPageString("Please.Select.Object"), GetPageString("Please.Select.Object.From.List"), _displayMember, _columnID });

			// In single selection mode the checkbox column is hidden; this is applied on every
			// render.
			LookupGrid.Bands.FromKey("Search").Columns.FromKey("Selected").Hidden = _singleSelection;

			base.OnPreRender(e);
		}

		#region Web Form Designer generated code

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Dieser Aufruf ist für den ASP.NET Web-Formular-Designer erforderlich.
			//
			InitializeComponent();
			// Search_Click is wired here rather than in InitializeComponent.
			this.Search.Click += new EventHandler(Search_Click);
			base.OnInit(e);
		}

		/// <summary>
		///		Erforderliche Methode für die Designerunterstützung. 
		///		Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		#region Event handlers

		private void Search_Click(object sender, EventArgs e)
		{
			// The typed keyword replaces the initial "%" value.
			_currentKeyword = Keyword.Text;
		}

		#endregion

		#region Implementation

		/// <summary>
		/// All session access goes through the container of _objectSessionID, so Page_Load must
		/// have parsed it first; a Guid.Empty ID addresses that empty-ID container.
		/// </summary>
		private T GetSessionData<T>(string key)
		{
			return SessionDataContainerHelper.GetSessionData<T>(_objectSessionID, key);
		}

		public T SetSessionData<T>(string key, T sessionData)
		{
			return SessionDataContainerHelper.SetSessionData<T>(_objectSessionID, key, sessionData);
		}
		#endregion
	}
}
