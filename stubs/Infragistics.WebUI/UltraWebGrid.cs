// Stand-in for the Infragistics.WebUI.UltraWebGrid web control (Infragistics NetAdvantage for ASP.NET), which no registry serves.
// A plain HTML table grid: bands of columns, rows of cells, data binding, paging, the server events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.Shared;

namespace Infragistics.WebUI.UltraWebGrid
{
	/// <summary>
	/// An ordered list of keyed objects (bands, columns, rows, cells); keys compare without case.
	/// </summary>
	public abstract class KeyedObjectCollectionBase : IEnumerable
	{
		internal readonly List<KeyedObjectBase> List = new List<KeyedObjectBase>();

		public int Count
		{
			get { return List.Count; }
		}

		internal int IndexOfItem(KeyedObjectBase item)
		{
			return List.IndexOf(item);
		}

		internal KeyedObjectBase FindByKey(string key)
		{
			return List.Find(o => string.Equals(o.Key, key, StringComparison.OrdinalIgnoreCase));
		}

		internal int InsertItem(int index, KeyedObjectBase item)
		{
			List.Insert(index, item);
			item.Collection = this;
			item.OnAddedToCollection(this);
			return index;
		}

		internal void RemoveItem(KeyedObjectBase item)
		{
			if (List.Remove(item))
				item.Collection = null;
		}

		public void Clear()
		{
			foreach (KeyedObjectBase item in List)
				item.Collection = null;
			List.Clear();
		}

		public void RemoveAt(int index)
		{
			RemoveItem(List[index]);
		}

		public IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}
	}

	public delegate void InitializeRowEventHandler(object sender, RowEventArgs e);

	public delegate void UpdateCellBatchEventHandler(object sender, CellEventArgs e);

	public delegate void DeleteRowBatchEventHandler(object sender, RowEventArgs e);

	public delegate void PageIndexChangedEventHandler(object sender, PageEventArgs e);

	/// <summary>
	/// The grid. Postback arguments: "Page:n" changes the page (1-based), "Delete:rowKey" deletes a
	/// row, "Update:rowKey:columnKey:value" updates a cell.
	/// </summary>
	public class UltraWebGrid : WebControl, INamingContainer, IPostBackEventHandler
	{
		private readonly UltraGridLayout _layout;

		public UltraWebGrid()
			: base(HtmlTextWriterTag.Div)
		{
			_layout = new UltraGridLayout(this);
		}

		public event InitializeRowEventHandler InitializeRow;

		public event UpdateCellBatchEventHandler UpdateCellBatch;

		public event DeleteRowBatchEventHandler DeleteRowBatch;

		public event PageIndexChangedEventHandler PageIndexChanged;

		public UltraGridLayout DisplayLayout
		{
			get { return _layout; }
		}

		public BandsCollection Bands
		{
			get { return _layout.Bands; }
		}

		/// <summary>The columns of the first band.</summary>
		public ColumnsCollection Columns
		{
			get
			{
				if (Bands.Count == 0)
					Bands.Add(new UltraGridBand());
				return Bands[0].Columns;
			}
		}

		public RowsCollection Rows
		{
			get { return _layout.Rows; }
		}

		public object DataSource { get; set; }

		public BrowserLevel Browser { get; set; }

		public override void DataBind()
		{
			OnDataBinding(EventArgs.Empty);
			Rows.Clear();
			IEnumerable data = ResolveData();
			if (data == null)
				return;
			foreach (object item in data)
			{
				if (Columns.Count == 0 && DisplayLayout.AutoGenerateColumns)
					GenerateColumns(item);
				var row = new UltraGridRow { DataItem = item };
				Rows.Add(row);
				foreach (UltraGridColumn column in Columns)
				{
					UltraGridCell cell = row.Cells.FromKey(column.Key);
					object value = DataValue(item, column.BaseColumnName ?? column.Key);
					if (value != null)
						cell.Value = value;
				}
				string keyField = Bands[0].DataKeyField;
				if (!string.IsNullOrEmpty(keyField))
					row.DataKey = DataValue(item, keyField);
				OnInitializeRow(new RowEventArgs(row, item));
			}
		}

		public void ExpandAll()
		{
			foreach (UltraGridRow row in Rows)
				row.Expand(true);
		}

		public void ClearSelectedRows()
		{
			DisplayLayout.SelectedRows.Clear();
		}

		protected internal virtual void OnInitializeRow(RowEventArgs e)
		{
			if (InitializeRow != null)
				InitializeRow(this, e);
		}

		protected virtual void OnUpdateCellBatch(CellEventArgs e)
		{
			if (UpdateCellBatch != null)
				UpdateCellBatch(this, e);
		}

		protected virtual void OnDeleteRowBatch(RowEventArgs e)
		{
			if (DeleteRowBatch != null)
				DeleteRowBatch(this, e);
		}

		protected virtual void OnPageIndexChanged(PageEventArgs e)
		{
			if (PageIndexChanged != null)
				PageIndexChanged(this, e);
		}

		public virtual void RaisePostBackEvent(string eventArgument)
		{
			string[] parts = (eventArgument ?? string.Empty).Split(new[] { ':' }, 4);
			switch (parts[0])
			{
				case "Page":
					int page = int.Parse(parts[1], CultureInfo.InvariantCulture);
					DisplayLayout.Pager.CurrentPageIndex = page;
					OnPageIndexChanged(new PageEventArgs(page));
					break;
				case "Delete":
					UltraGridRow deleted = Rows.FromKey(parts[1]);
					if (deleted == null)
						break;
					var args = new RowEventArgs(deleted, deleted.DataItem);
					OnDeleteRowBatch(args);
					if (!args.Cancel)
						Rows.Remove(deleted);
					break;
				case "Update":
					UltraGridRow row = Rows.FromKey(parts[1]);
					UltraGridCell cell = row == null ? null : row.Cells.FromKey(parts[2]);
					if (cell == null)
						break;
					object old = cell.Value;
					cell.Value = parts[3];
					var cellArgs = new CellEventArgs(cell);
					OnUpdateCellBatch(cellArgs);
					if (cellArgs.Cancel)
						cell.Value = old;
					break;
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			if (!string.IsNullOrEmpty(DisplayLayout.FrameStyle.CssClass))
				writer.AddAttribute(HtmlTextWriterAttribute.Class, DisplayLayout.FrameStyle.CssClass);
			writer.RenderBeginTag(HtmlTextWriterTag.Table);
			List<UltraGridColumn> visible = Columns.Cast<UltraGridColumn>().Where(c => !c.Hidden).ToList();
			if (Bands.Count == 0 || Bands[0].ColHeadersVisible != ShowMarginInfo.No)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				foreach (UltraGridColumn column in visible)
				{
					if (!column.Width.IsEmpty)
						writer.AddStyleAttribute(HtmlTextWriterStyle.Width, column.Width.ToString());
					writer.RenderBeginTag(HtmlTextWriterTag.Th);
					writer.Write(column.HeaderText);
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
			}
			int index = 0;
			foreach (UltraGridRow row in PageRows())
				RenderRow(writer, row, visible, index++);
			writer.RenderEndTag();
			RenderPager(writer);
		}

		private void RenderRow(HtmlTextWriter writer, UltraGridRow row, List<UltraGridColumn> columns, int index)
		{
			Style rowStyle = index % 2 == 1 && !string.IsNullOrEmpty(DisplayLayout.RowAlternateStyleDefault.CssClass)
				? DisplayLayout.RowAlternateStyleDefault : DisplayLayout.RowStyleDefault;
			row.Style.MergeWith(rowStyle);
			row.Style.AddAttributesToRender(writer);
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			foreach (UltraGridColumn column in columns)
			{
				UltraGridCell cell = row.Cells.FromKey(column.Key);
				column.CellStyle.AddAttributesToRender(writer);
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.Write(column.HTMLEncodeContent ? HttpUtility.HtmlEncode(cell.Text) : cell.Text);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
			if (row.Expanded)
				foreach (UltraGridRow child in row.Rows)
					RenderRow(writer, child, columns, index);
		}

		private IEnumerable<UltraGridRow> PageRows()
		{
			PagerStyle pager = DisplayLayout.Pager;
			IEnumerable<UltraGridRow> rows = Rows.Cast<UltraGridRow>();
			if (!pager.AllowPaging || pager.AllowCustomPaging || pager.PageSize <= 0)
				return rows;
			return rows.Skip((Math.Max(pager.CurrentPageIndex, 1) - 1) * pager.PageSize).Take(pager.PageSize);
		}

		private void RenderPager(HtmlTextWriter writer)
		{
			PagerStyle pager = DisplayLayout.Pager;
			if (!pager.AllowPaging || pager.PageCount <= 1 || Page == null)
				return;
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			for (int page = 1; page <= pager.PageCount; page++)
			{
				if (page == pager.CurrentPageIndex)
				{
					writer.Write(page);
				}
				else
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, "Page:" + page));
					writer.RenderBeginTag(HtmlTextWriterTag.A);
					writer.Write(page);
					writer.RenderEndTag();
				}
				writer.Write(" ");
			}
			writer.RenderEndTag();
		}

		private IEnumerable ResolveData()
		{
			object source = DataSource;
			var set = source as DataSet;
			if (set != null)
				source = set.Tables[0];
			var listSource = source as IListSource;
			if (listSource != null)
				return listSource.GetList();
			return source as IEnumerable;
		}

		private void GenerateColumns(object item)
		{
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(item))
				Columns.Add(new UltraGridColumn(property.Name, property.DisplayName, ColumnType.NotSet, null));
		}

		private static object DataValue(object item, string field)
		{
			PropertyDescriptor property = TypeDescriptor.GetProperties(item).Find(field, true);
			return property == null ? null : property.GetValue(item);
		}
	}

	public class UltraGridLayout
	{
		private readonly UltraWebGrid _grid;

		internal UltraGridLayout(UltraWebGrid grid)
		{
			_grid = grid;
			Bands = new BandsCollection(grid);
			Rows = new RowsCollection(null) { Grid = grid };
			Pager = new PagerStyle(this);
			AutoGenerateColumns = true;
		}

		public BandsCollection Bands { get; private set; }

		public RowsCollection Rows { get; private set; }

		public PagerStyle Pager { get; private set; }

		public SelectedRowsCollection SelectedRows { get; } = new SelectedRowsCollection();

		public ClientSideEvents ClientSideEvents { get; } = new ClientSideEvents();

		public GroupByBox GroupByBox { get; } = new GroupByBox();

		public Style FrameStyle { get; } = new Style();

		public Style RowStyleDefault { get; } = new Style();

		public Style RowAlternateStyleDefault { get; } = new Style();

		public bool AutoGenerateColumns { get; set; }

		public bool EnableInternalRowsManagement { get; set; }

		public bool UseFixedHeaders { get; set; }

		public AllowAddNew AllowAddNewDefault { get; set; }

		public AllowColumnMoving AllowColumnMovingDefault { get; set; }

		public AllowDelete AllowDeleteDefault { get; set; }

		public AllowSorting AllowSortingDefault { get; set; }

		public AllowUpdate AllowUpdateDefault { get; set; }

		public CellClickAction CellClickActionDefault { get; set; }

		public RowSelectors RowSelectorsDefault { get; set; }

		public SelectType SelectTypeColDefault { get; set; }

		public SelectType SelectTypeRowDefault { get; set; }

		public ViewType ViewType { get; set; }

		internal int RowCount
		{
			get { return _grid.Rows.Count; }
		}
	}

	public class PagerStyle
	{
		private readonly UltraGridLayout _layout;
		private int _pageCount;

		internal PagerStyle(UltraGridLayout layout)
		{
			_layout = layout;
			CurrentPageIndex = 1;
		}

		public bool AllowPaging { get; set; }

		/// <summary>With custom paging the rows hold only the current page and PageCount is set by the caller.</summary>
		public bool AllowCustomPaging { get; set; }

		public int PageSize { get; set; }

		/// <summary>The current page, from 1.</summary>
		public int CurrentPageIndex { get; set; }

		public int PageCount
		{
			get
			{
				if (AllowCustomPaging || PageSize <= 0)
					return _pageCount;
				return (_layout.RowCount + PageSize - 1) / PageSize;
			}
			set { _pageCount = value; }
		}

		public PagerAppearance PagerAppearance { get; set; }

		public PagerStyleMode StyleMode { get; set; }
	}

	public class GroupByBox
	{
		public bool Hidden { get; set; }
	}

	/// <summary>Names of the client-side script functions that handle the grid's client events.</summary>
	public class ClientSideEvents
	{
		/// <summary>
		/// These names are only stored. This stub renders no script, so none of them is ever
		/// called, unlike Infragistics, whose grid calls them on the client.
		/// </summary>
		public string AfterCellUpdateHandler { get; set; }

		public string AfterColumnSizeChangeHandler { get; set; }

		public string AfterRowExpandedHandler { get; set; }

		public string BeforeSortColumnHandler { get; set; }

		public string CellClickHandler { get; set; }

		public string DblClickHandler { get; set; }

		public string InitializeLayoutHandler { get; set; }

		public string KeyDownHandler { get; set; }

		public string RowSelectorClickHandler { get; set; }
	}

	public class SelectedRowsCollection : List<UltraGridRow>
	{
	}

	public class BandsCollection : KeyedObjectCollectionBase
	{
		private readonly UltraWebGrid _grid;

		internal BandsCollection(UltraWebGrid grid)
		{
			_grid = grid;
		}

		public UltraGridBand this[int index]
		{
			get { return (UltraGridBand)List[index]; }
		}

		public int Add(UltraGridBand band)
		{
			band.Grid = _grid;
			return InsertItem(Count, band);
		}

		public UltraGridBand FromKey(string key)
		{
			return (UltraGridBand)FindByKey(key);
		}

		public void Remove(UltraGridBand band)
		{
			RemoveItem(band);
		}
	}

	public class UltraGridBand : KeyedObjectBase
	{
		public UltraGridBand()
		{
			Columns = new ColumnsCollection(this);
			SortedColumns = new SortedColsCollection();
		}

		public UltraWebGrid Grid { get; internal set; }

		public ColumnsCollection Columns { get; private set; }

		public SortedColsCollection SortedColumns { get; private set; }

		public string DataKeyField { get; set; }

		public string BaseTableName { get; set; }

		public string AddButtonCaption { get; set; }

		public AllowAddNew AllowAdd { get; set; }

		public AllowUpdate AllowUpdate { get; set; }

		public ShowMarginInfo ColHeadersVisible { get; set; }

		public Expandable Expandable { get; set; }

		/// <summary>Indentation of the band's rows in pixels.</summary>
		public int Indentation { get; set; }
	}

	public class SortedColsCollection : List<UltraGridColumn>
	{
		/// <summary>Sorts by the column too (multiColumnSort) or by it alone.</summary>
		public void Add(UltraGridColumn column, bool multiColumnSort)
		{
			if (!multiColumnSort)
				Clear();
			if (!Contains(column))
				Add(column);
		}
	}

	public class ColumnsCollection : KeyedObjectCollectionBase
	{
		public ColumnsCollection()
		{
		}

		internal ColumnsCollection(UltraGridBand band)
		{
			Band = band;
		}

		internal UltraGridBand Band { get; private set; }

		public UltraGridColumn this[int index]
		{
			get { return (UltraGridColumn)List[index]; }
		}

		public int Add(UltraGridColumn column)
		{
			return InsertItem(Count, column);
		}

		public int Add(string key)
		{
			return Add(new UltraGridColumn(key, key, ColumnType.NotSet, null));
		}

		public void Insert(int index, UltraGridColumn column)
		{
			InsertItem(index, column);
		}

		public UltraGridColumn FromKey(string key)
		{
			return (UltraGridColumn)FindByKey(key);
		}

		/// <summary>Replaces the columns with copies of the source's columns.</summary>
		public void CopyFrom(ColumnsCollection source)
		{
			Clear();
			foreach (UltraGridColumn column in source)
				Add(column.Copy());
		}

		public bool Contains(UltraGridColumn column)
		{
			return List.Contains(column);
		}

		public int IndexOf(UltraGridColumn column)
		{
			return List.IndexOf(column);
		}

		public void Remove(UltraGridColumn column)
		{
			RemoveItem(column);
		}
	}

	public class ColumnHeader
	{
		public string Caption { get; set; }

		public AppearanceStyle Style { get; } = new AppearanceStyle();

		public FixedHeaderIndicator FixedHeaderIndicator { get; set; }
	}

	public class UltraGridColumn : KeyedObjectBase
	{
		public UltraGridColumn()
		{
			Header = new ColumnHeader();
			ValueList = new ValueList();
			CellStyle = new AppearanceStyle();
			HTMLEncodeContent = true;
		}

		public UltraGridColumn(string key, string headerText, ColumnType type, object defaultValue)
			: this()
		{
			Key = key;
			BaseColumnName = key;
			Header.Caption = headerText;
			Type = type;
			DefaultValue = defaultValue;
		}

		public UltraGridBand Band
		{
			get
			{
				var columns = Collection as ColumnsCollection;
				return columns == null ? null : columns.Band;
			}
		}

		public string BaseColumnName { get; set; }

		public ColumnHeader Header { get; private set; }

		public string HeaderText
		{
			get { return Header.Caption; }
			set { Header.Caption = value; }
		}

		public ColumnType Type { get; set; }

		public string DataType { get; set; }

		public object DefaultValue { get; set; }

		public string Format { get; set; }

		/// <summary>ID of the editor control that edits the column's cells.</summary>
		public string EditorControlID { get; set; }

		public bool Hidden { get; set; }

		public Unit Width { get; set; }

		public bool HTMLEncodeContent { get; set; }

		public bool IsGroupByColumn { get; set; }

		public AllowGroupBy AllowGroupBy { get; set; }

		public AllowSizing AllowResize { get; set; }

		public AllowUpdate AllowUpdate { get; set; }

		public CellMultiline CellMultiline { get; set; }

		public SortIndicator SortIndicator { get; set; }

		public AppearanceStyle CellStyle { get; private set; }

		public ValueList ValueList { get; private set; }

		internal UltraGridColumn Copy()
		{
			var copy = (UltraGridColumn)MemberwiseClone();
			copy.Collection = null;
			copy.Header = new ColumnHeader { Caption = Header.Caption, FixedHeaderIndicator = Header.FixedHeaderIndicator };
			copy.CellStyle = new AppearanceStyle();
			copy.CellStyle.CopyFrom(CellStyle);
			return copy;
		}

		/// <summary>Moves the column to the given position in its collection.</summary>
		public void Move(int index)
		{
			KeyedObjectCollectionBase columns = Collection;
			columns.RemoveItem(this);
			columns.InsertItem(Math.Min(index, columns.Count), this);
		}
	}

	public class ValueList
	{
		public ValueListItemsCollection ValueListItems { get; } = new ValueListItemsCollection();
	}

	public class ValueListItemsCollection : List<ValueListItem>
	{
		public ValueListItem Add(object dataValue, string displayText)
		{
			var item = new ValueListItem(displayText, dataValue);
			Add(item);
			return item;
		}
	}

	public class ValueListItem
	{
		public ValueListItem(string displayText, object dataValue)
		{
			DisplayText = displayText;
			DataValue = dataValue;
		}

		public string DisplayText { get; set; }

		public object DataValue { get; set; }
	}

	public class RowsCollection : KeyedObjectCollectionBase
	{
		internal RowsCollection(UltraGridRow parentRow)
		{
			ParentRow = parentRow;
		}

		internal UltraGridRow ParentRow { get; private set; }

		internal UltraWebGrid Grid { get; set; }

		public UltraGridRow this[int index]
		{
			get { return (UltraGridRow)List[index]; }
		}

		public int Add(UltraGridRow row)
		{
			return InsertItem(Count, row);
		}

		/// <summary>Adds the row, creating a cell for each column of the band and raising InitializeRow when asked.</summary>
		public int Add(UltraGridRow row, bool createCells, bool raiseInitializeRow)
		{
			int index = Add(row);
			UltraWebGrid grid = row.Grid;
			if (createCells && grid != null)
				foreach (UltraGridColumn column in grid.Columns)
					row.Cells.FromKey(column.Key);
			if (raiseInitializeRow && grid != null)
				grid.OnInitializeRow(new RowEventArgs(row, row.DataItem));
			return index;
		}

		public UltraGridRow FromKey(string key)
		{
			return (UltraGridRow)FindByKey(key);
		}

		public void Remove(UltraGridRow row)
		{
			RemoveItem(row);
		}
	}

	public class UltraGridRow : KeyedObjectBase
	{
		public UltraGridRow()
		{
			Cells = new CellsCollection(this);
			Rows = new RowsCollection(this);
			Style = new AppearanceStyle();
		}

		public UltraGridRow(object[] values)
			: this()
		{
			foreach (object value in values)
				Cells.Add(new UltraGridCell { Value = value });
		}

		public CellsCollection Cells { get; private set; }

		/// <summary>The child rows.</summary>
		public RowsCollection Rows { get; private set; }

		public bool HasChildRows
		{
			get { return Rows.Count > 0; }
		}

		public object DataKey { get; set; }

		public object DataItem { get; internal set; }

		public AppearanceStyle Style { get; private set; }

		public UltraGridBand Band
		{
			get
			{
				UltraWebGrid grid = Grid;
				int level = 0;
				for (UltraGridRow parent = ParentRow; parent != null; parent = parent.ParentRow)
					level++;
				return grid == null || grid.Bands.Count <= level ? null : grid.Bands[level];
			}
		}

		internal UltraGridRow ParentRow
		{
			get
			{
				var rows = Collection as RowsCollection;
				return rows == null ? null : rows.ParentRow;
			}
		}

		internal UltraWebGrid Grid
		{
			get
			{
				UltraGridRow top = this;
				while (top.ParentRow != null)
					top = top.ParentRow;
				var rows = top.Collection as RowsCollection;
				return rows == null ? null : rows.Grid;
			}
		}

		/// <summary>Makes the row the grid's active (and only selected) row.</summary>
		public void Activate()
		{
			UltraWebGrid grid = Grid;
			if (grid == null)
				return;
			grid.DisplayLayout.SelectedRows.Clear();
			grid.DisplayLayout.SelectedRows.Add(this);
		}

		/// <summary>Whether the child rows are shown.</summary>
		public bool Expanded { get; set; }

		internal void Expand(bool recursive)
		{
			Expanded = true;
			if (recursive)
				foreach (UltraGridRow child in Rows)
					child.Expand(true);
		}
	}

	/// <summary>The heading row of a group of rows (the stand-in grid builds no groups itself).</summary>
	public class GroupByRow : UltraGridRow
	{
	}

	public class CellsCollection : KeyedObjectCollectionBase
	{
		private readonly UltraGridRow _row;

		internal CellsCollection(UltraGridRow row)
		{
			_row = row;
		}

		public UltraGridCell this[int index]
		{
			get { return (UltraGridCell)List[index]; }
		}

		public int Add(UltraGridCell cell)
		{
			cell.Row = _row;
			return InsertItem(Count, cell);
		}

		/// <summary>The cell of the column with the key; made on first use when the row's grid has that column.</summary>
		public UltraGridCell FromKey(string key)
		{
			var cell = (UltraGridCell)FindByKey(key);
			if (cell != null)
				return cell;
			UltraWebGrid grid = _row.Grid;
			UltraGridColumn column = grid == null ? null : grid.Columns.FromKey(key);
			if (column == null)
				return null;
			if (column.Index < Count && ((UltraGridCell)List[column.Index]).Key == null)
			{
				cell = (UltraGridCell)List[column.Index];
				cell.Key = column.Key;
				return cell;
			}
			cell = new UltraGridCell { Key = column.Key, Value = column.DefaultValue };
			Add(cell);
			return cell;
		}
	}

	public class UltraGridCell : KeyedObjectBase
	{
		private string _text;

		public UltraGridRow Row { get; internal set; }

		public UltraGridColumn Column
		{
			get
			{
				UltraWebGrid grid = Row == null ? null : Row.Grid;
				return grid == null ? null : grid.Columns.FromKey(Key) ?? (Index < grid.Columns.Count ? grid.Columns[Index] : null);
			}
		}

		public object Value { get; set; }

		/// <summary>The shown text: set explicitly, or the value formatted with the column's format.</summary>
		public string Text
		{
			get
			{
				if (_text != null || Value == null)
					return _text ?? string.Empty;
				UltraGridColumn column = Column;
				var formattable = Value as IFormattable;
				return formattable != null && column != null && !string.IsNullOrEmpty(column.Format)
					? formattable.ToString(column.Format, CultureInfo.CurrentCulture)
					: Convert.ToString(Value, CultureInfo.CurrentCulture);
			}
			set { _text = value; }
		}

		public AllowEditing AllowEditing { get; set; }

		public AppearanceStyle Style { get; } = new AppearanceStyle();

		public string GetText()
		{
			return Text;
		}
	}

	public class RowEventArgs : CancelEventArgs
	{
		public RowEventArgs(UltraGridRow row, object data)
		{
			Row = row;
			Data = data;
		}

		public UltraGridRow Row { get; private set; }

		/// <summary>The data item the row was bound from.</summary>
		public object Data { get; private set; }
	}

	public class CellEventArgs : CancelEventArgs
	{
		public CellEventArgs(UltraGridCell cell)
		{
			Cell = cell;
		}

		public UltraGridCell Cell { get; private set; }
	}

	public class PageEventArgs : EventArgs
	{
		public PageEventArgs(int newPageIndex)
		{
			NewPageIndex = newPageIndex;
		}

		public int NewPageIndex { get; private set; }
	}

	public enum ColumnType { NotSet, Text, CheckBox, DropDownList, Custom, WebDateTimeEdit }

	public enum AllowUpdate { NotSet, Yes, No, RowTemplateOnly }

	public enum AllowAddNew { NotSet, Yes, No }

	public enum AllowDelete { NotSet, Yes, No }

	public enum AllowColumnMoving { NotSet, None, OnClient, OnServer }

	public enum AllowSorting { NotSet, No, Yes, OnClient }

	public enum AllowGroupBy { NotSet, Yes, No }

	public enum AllowSizing { NotSet, Fixed, Free }

	public enum AllowEditing { NotSet, Yes, No, CurrentRow }

	public enum CellMultiline { NotSet, No, Yes }

	public enum ShowMarginInfo { NotSet, Yes, No }

	public enum FixedHeaderIndicator { NotSet, Default, Button, None }

	public enum BrowserLevel { Auto, UpLevel, DownLevel, Xml }

	public enum SortIndicator { None, Ascending, Descending, Disabled }

	public enum CellClickAction { NotSet, Edit, RowSelect, CellSelect }

	public enum SelectType { NotSet, None, Single, Extended }

	public enum RowSelectors { NotSet, No, Yes }

	public enum Expandable { NotSet, Yes, No }

	public enum ViewType { NotSet, Flat, Hierarchical, OutlookGroupBy }

	public enum PagerStyleMode { NextPrev, Numeric, CustomLabels }

	public enum PagerAppearance { Bottom, Top, Both }
}
