/*
 * Projects a list of LayerBase definitions onto a hierarchical grid, one band per layer. BuildGrid
 * is the entry point: it stores the layers, rebuilds the bands ordered by OrderLayer, and turns
 * lookup columns into drop-down lists. It then builds a DataSet from each layer's table and
 * relations and binds it. While rows bind, InitializeRow runs each layer's CustomAction delegates
 * per cell, and OnPreRender writes the header captions. LayerCollection is not kept in ViewState,
 * so it must be set again on each request, as BuildGrid does, before those handlers use it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Utility;
using talnerex.SPS.Utility;

namespace talnerex.Portal.WebUI.Controls.LayerControl
{
	/// <summary>
	/// User control for projectin dataset onto a grid by layers defenition - LaayerBase and derived classes like 
	/// </summary>
	public class LayerView : BaseUserControl
	{
		/// <summary>
		/// Value stored for the placeholder item of pickup drop-downs; it is the text "null", not a
		/// null reference.
		/// </summary>
		private static readonly string _selectDefaultValue = "null";
		protected BasicGrid TabGrid;
		public List<LayerBase> LayerCollection { get; set; }
		public BasicGrid MainGrid
		{
			get
			{
				return TabGrid;
			}
		}
		/// <summary>
		/// Round-trips a DataSet through ViewState across postbacks and returns null when none has
		/// been stored.
		/// </summary>
		public DataSet MainSet
		{
			get
			{
				if (ViewState["MainDataSet"] == null) return null;

				return (DataSet)ViewState["MainDataSet"];
			}
			set
			{
				ViewState["MainDataSet"] = value;
			}
		}
		/// <summary>
		/// The first read stores the default of true in ViewState, so it persists until set to
		/// false.
		/// </summary>
		public bool IsPageFirstLoad
		{
			get
			{
				if (ViewState["IsPageFirstLoad"] == null)
				{
					ViewState["IsPageFirstLoad"] = true;
				}
				return (bool)ViewState["IsPageFirstLoad"];
			}
			set
			{
				ViewState["IsPageFirstLoad"] = value;
			}
		}

		public string CssClass { get; set; }

		public bool ExpandAll { get; set; }

		/// <summary>
		/// Exposes the grid's client-side event settings so a hosting page can attach script
		/// handlers.
		/// </summary>
		public ClientSideEvents ClientHandlers
		{
			get
			{
				return TabGrid.DisplayLayout.ClientSideEvents;
			}
		}

		#region Overriden

		/// <summary>
		/// The handler is attached before any DataBind can run; CssClass is appended with a leading
		/// space so the grid keeps its existing class, and it only takes effect if set before Init.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			TabGrid.InitializeRow += TabGridInitializeRow;

			if (!string.IsNullOrEmpty(CssClass))
			{
				TabGrid.CssClass += " " + CssClass;
			}

			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)
		{
		}
		#endregion

		#region core of layers lib - Buildgrid

		/// <summary>
		/// creates Grid bands by layer defenition then gets a datset from datasource and binfs to proper layer 
		/// </summary>
		/// <param name="layerCollection"></param>
		public void BuildGrid(List<LayerBase> layerCollection, bool forcedBuild = false)
		{
			// An empty list alerts and returns without touching the bands or data already on the
			// grid.
			if (layerCollection.Count == 0)
			{
				RegisterStartupAlert("Warning", @"LayerCollection is empty");
				return;
			}
			else
			{
				LayerCollection = layerCollection; //wet the layer collection to store for postbacks

				CreateGridBands(layerCollection); //buill bands

				// Bands are indexed by OrderLayer, so OrderLayer values must match band positions,
				// for example 0, 1, 2 for three layers added in ascending order.
				foreach (LayerBase l in layerCollection)
					SetupPickupColumns(MainGrid.Bands[l.OrderLayer]); //add lookups to grid columns if one is defined


				DataSet mainSet = GetDataSet(layerCollection); //get dataset for grid
				BindGrid(mainSet);
			}
		}


		/// <summary>
		/// Clears the bands, then appends one band per layer in ascending OrderLayer order, with
		/// the columns sorted by Order.
		/// </summary>
		private void CreateGridBands(IEnumerable<LayerBase> bands)
		{
			MainGrid.Bands.Clear(); //clear bands collection

			foreach (LayerBase l in bands.OrderBy(b => b.OrderLayer))
			{
				UltraGridBand gridBand = new UltraGridBand() //define band options
				{
					DataKeyField = l.KeyField,
					ColHeadersVisible = l.HeadersVisible ?
																													 ShowMarginInfo.Yes : ShowMarginInfo.No,
					Expandable = l.Expandable ?
																													 Expandable.Yes : Expandable.No,
					AllowUpdate = l.AllowUpdate
																													 ? AllowUpdate.Yes : AllowUpdate.No,
					AllowAdd = l.AllowAdd
												? AllowAddNew.Yes : AllowAddNew.No,
				};


				foreach (LayerField c in l.Columns.OrderBy(c => c.Order))//define band columns
				{
					UltraGridColumn gridcol = new UltraGridColumn //define column options
					{
						BaseColumnName = c.ColumnName,
						Hidden = c.Hidden,
						Key = c.Key, //set key as defined
						Width = c.Width,
						AllowUpdate = c.AllowUpdate
																									? Infragistics.WebUI.UltraWebGrid.AllowUpdate.Yes
																									: Infragistics.WebUI.UltraWebGrid.AllowUpdate.No,
						Type = c.Type,
						CellStyle = { HorizontalAlign = c.HorizontalAlign },
						CellMultiline = c.Multiline
																							 ? CellMultiline.Yes
																							 : CellMultiline.No
					};

					// The grid's default format stays when no mask is given.
					if (!string.IsNullOrEmpty(c.FormatMask))
						gridcol.Format = c.FormatMask;

					gridBand.Columns.Add(gridcol); //add a column to a band
				}

				// A child band's ServiceName column is narrowed to line up with the top band. For
				// example, a top width of 300px, OrderLayer 2 and an indentation of 20 give 260px.
				// This needs a ServiceName column in every band and band 0 already added.
				if (!l.Properties.IsTopBand) //shift only not for the top band
					gridBand.Columns.FromKey("ServiceName")
					        .Width = Unit.Pixel((int)MainGrid.Bands[0].Columns.FromKey("ServiceName").Width.Value -
																				l.OrderLayer * gridBand.Indentation);


				// Any band already at this layer's index is removed before the new band is
				// appended.
				if (MainGrid.Bands[l.OrderLayer] != null)  //remove tample layer
					MainGrid.Bands.Remove(MainGrid.Bands[l.OrderLayer]);

				MainGrid.Bands.Add(gridBand); //add a band to grid
			}
		}

		/// <summary>
		/// Core method to build dataset based upon layers defenition and relations between layers, 
		/// creates relations between Datasets
		/// </summary>
		/// <param name="layerCollection"></param>
		/// <returns></returns>
		private DataSet GetDataSet(IEnumerable<LayerBase> layerCollection)
		{
			// Tables are added in OrderLayer order so that table positions match band positions. A
			// layer returning no table is skipped, unless it is the top band, which gets an empty
			// table in its place.
			DataSet mainSet = new DataSet(); //init basic dataset

			foreach (LayerBase l in layerCollection.OrderBy(b => b.OrderLayer))
			{
				DataTable layerTable = l.GetTable(); //retrieve tables data

				if (layerTable != null)
					mainSet.Tables.Add(layerTable);
				else
				{
					if (l.Properties.IsTopBand)
						mainSet.Tables.Add(new DataTable());
				}
			}

			foreach (LayerBase l in layerCollection)
			{
				//apply relations

				if (l.Relation != null)
				{
					var r = l.Relation.Value;

					// Relations resolve tables by name (LayerName by default), so a relation is
					// added only when both its parent (Base) and child (Foraign) tables exist.
					if (mainSet.Tables.Contains(r.BaseTableName) && mainSet.Tables.Contains(r.ForaignTableName))
					{
						mainSet.Relations.Add(mainSet.Tables[r.BaseTableName].Columns[r.BaseColumnName],
																mainSet.Tables[r.ForaignTableName].Columns[r.ForaignColumnName]);
					
					
					}
				}
			}

			// Marks every loaded row as unchanged so that later edits are tracked from this state.
			mainSet.AcceptChanges();

			return mainSet;
		}

		public void BindGrid(DataSet mainset)
		{
			// A null set leaves the grid's previous binding in place.
			if (mainset == null) return; //gurantee

			MainGrid.DataSource = mainset; //set to DataSource
			MainGrid.DataBind(); //bind to a grid
			// Expanding happens after DataBind because rows exist only then.
			if (ExpandAll) MainGrid.ExpandAll();
		}
		#endregion

		#region  private methods

		/// <summary>
		/// Runs once per bound row. e.Data is cast to DataRowView, so the grid must be bound to
		/// DataSet tables, as BindGrid does.
		/// </summary>
		private void TabGridInitializeRow(object sender, RowEventArgs e)
		{
			//Peroform custom actions
			var row = (DataRowView)e.Data;
			UltraGridRow gridRow = e.Row;
			foreach (UltraGridCell cell in gridRow.Cells)
			{
				if (cell.Column.Type == ColumnType.CheckBox)
				{
					cell.Column.CellStyle.HorizontalAlign = HorizontalAlign.Center;
					cell.Column.CellStyle.CssClass += "fixGridCheckBox fixCheckBox";
				}

				// The layer is found by matching the band's table name to LayerName;
				// SingleOrDefault throws if two layers share a name.
				LayerBase l = LayerCollection.SingleOrDefault(bn => bn.LayerName.Equals(gridRow.Band.BaseTableName));

				if (l != null)
				{

					// Actions match on the grid column Key, not the field's ColumnName; every
					// matching action runs for this cell in list order.
					List<CustomAction> actions =
							 l.Actions.Where(act => act.ColumnName == cell.Column.Key).ToList();


					foreach (CustomAction action in actions)
					{
						action.Execute(cell, row);

					}
				}

			}
		}


		/// <summary>
		/// Row styles are set on every request; captions are applied only when layers are known,
		/// and an error in that loop is shown as an alert instead of being thrown.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{


			MainGrid.DisplayLayout.RowStyleDefault.CssClass = "igGridCell";

			MainGrid.DisplayLayout.RowAlternateStyleDefault.CssClass = "igGridCell";

			if (LayerCollection == null) return;

			try
			{

				//set custom headers to columns

				foreach (LayerBase l in LayerCollection)
				{
					if (l.HeadersVisible)
					{
						// Missing bands are skipped; a caption falls back to ColumnName when
						// Caption is empty.
						UltraGridBand band = MainGrid.Bands[l.OrderLayer];
						if (band == null) continue;
						foreach (LayerField c in l.Columns)
						{
							UltraGridColumn column = band.Columns.FromKey(c.Key);
							if (column != null)
								column.HeaderText =
										 !string.IsNullOrEmpty(c.Caption) ? c.Caption : c.ColumnName;
						}
					}


				}


			}
			catch (Exception ex)
			{
				RegisterStartupAlert(ex);
			}
			finally
			{
				base.OnPreRender(e);
			}
		}


		/// <summary>
		/// Builds column to column lookup, if defined, may define mandatory field in future
		/// </summary>
		/// <param name="band"></param>
		private void SetupPickupColumns(UltraGridBand band)
		{
			// Skips identity, selection and expression columns, as well as "__Value" and
			// ImagePickup columns. Each remaining column is looked up among the service item class
			// attributes with "Expression_Attr" removed, so "Expression_AttrCost" looks up "Cost".
			// Attributes whose PickupAttribute is 0 become drop-down lists.
			foreach (UltraGridColumn column in band.Columns)
			{
				if (column.Key == "ID" || column.Key == "Selected" || column.Key == "Expression-TypeID" ||
						column.Key == "Expression-ObjectID" || column.BaseColumnName.EndsWith("__Value") ||

						column.BaseColumnName == "ImagePickup")
				{
					continue;
				}

				var attributes = talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.ClassAttributeCollection(Portal.Common.DataContracts.PortalConsts.SVCPortfolioClassServiceItemId);

				var attribute = attributes[column.BaseColumnName.Replace("Expression_Attr", "")];

				if (attribute != null && attribute.PickupAttribute == 0)
				{

					var pickup = new PickupItemsProvider(attribute);

					column.Type = ColumnType.DropDownList;

					// Clearing first stops repeated builds from duplicating items; the placeholder
					// item always comes first.
					column.ValueList.ValueListItems.Clear();
					column.ValueList.ValueListItems.Add(_selectDefaultValue, "<Select a Value>".HtmlEncode());
					foreach (PickupItem i in pickup.GetItems())
					{

						var displayVal = i.DisplayString.HtmlEncode();

						// Display text is HTML-encoded and an empty text shows as a single space;
						// each item's value is Value.ToString().
						var valueItem = new ValueListItem((string.IsNullOrEmpty(displayVal)) ? " " : displayVal, i.Value.ToString());

						column.ValueList.ValueListItems.Add(valueItem);

					}

				}

			}
		}

		#endregion
	}
}
