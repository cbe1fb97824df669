#region using

using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebToolbar;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.Images;
using talnerex.SPS.WebUI.Components.Controls.Toolbars;
using GRM = talnerex.SPS.WebUI.Resources.GRM;

#endregion

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	public static class SpsGridRenderer
	{
		#region Constants

		private static readonly Unit DefaultButtonWidth = Unit.Pixel(30);

		public class ToolbarButtons
		{
			public ToolbarButtons(string[] titles, string[] keys, bool[] visibilities, int[] widths, string[] images, string[] tags)
			{
				Titles = titles;
				Keys = keys;
				Visibilities = visibilities;
				Widths = widths;
				Images = images;
				Tags = tags;
			}

			/// <summary>
			/// Gives every button the same tag, sized from titles.Length, so titles must not be
			/// null here.
			/// </summary>
			public ToolbarButtons(string[] titles, string[] keys, bool[] visibilities, int[] widths, string[] images, string tag) :
				this(titles, keys, visibilities, widths, images, BuidInitializedArray(tag, titles.Length))
			{
			}

			public string[] Titles { get; private set; }

			public string[] Keys { get; private set; }

			public bool[] Visibilities { get; private set; }

			public int[] Widths { get; private set; }

			public string[] Images { get; private set; }

			public string[] Tags { get; private set; }
		}

		/// <summary>
		/// Returns an array of length times filled with value; zero times gives an empty array, a
		/// negative count throws.
		/// </summary>
		private static T[] BuidInitializedArray<T>(T value, int times)
		{
			T[] array = new T[times];
			for (int i = 0; i < times; i++)
			{
				array[i] = value;
			}
			return array;
		}

		// Empty image for grid's cell with link to image
		private const string EmptyImageLink = "/SPS/images/icon16_anytype.gif";

		/// <summary>
		/// Client key-down handler for grid rows; it returns true for the Delete key (46) and
		/// leaves every other key undefined.
		/// </summary>
		private const string RowKeyDownScript = "<script lang='jscript'>function OnKeyDownGridRow(gn, id , key){" +
			"if (key == 46 /* Del */)return true;}</script>";

		/// <summary>
		/// Prefix of the ARGB notation stored in data, e.g. "0xFF00FF00" stands for "#00FF00" on
		/// the page.
		/// </summary>
		private const string ColorSysPrefix = "0xFF";

		private const string EmptyColor = "#151D25";

		/// <summary>
		/// Keys are lower case because RenderToolbarButton looks images up with ToLowerInvariant;
		/// add new entries in lower case or they never match.
		/// </summary>
		private static readonly Dictionary<string, string> DefaultDisabledImages = new Dictionary<string, string>
		{
			{ "/sps/images/icons/16x16/delete.png", "/SPS/Images/Icons/16x16/Delete_disabled.png" },
			{ "/sps/images/icons/16x16/add.png", "/SPS/Images/Add_disabled.png" },
			{ "/sps/images/icons/16x16/document_new.png", "/SPS/Images/Icons/16x16/document_new_disabled.png" }
		};

		private const string ImageSize = "16x16";

		#endregion

		#region Local Methods

		/// <summary>
		/// Client ids replace underscores in the grid id with "x", then append "_rc_row_column";
		/// rowsCounter is advanced once per rendered cell so element ids stay unique.
		/// </summary>
		private static string RenderColorPickerControlMarkup(BasicGrid grid, int rowIndex, int columnIndex, object dataKey,
			string initialColor, bool isReadonly, ref int rowsCounter)
		{
			string columnId = string.Format("{0}_rc_{1}_{2}", grid.ClientID.Replace("_", "x"), rowIndex, columnIndex);
			string colorPickerMarkup = RendererColorPickerMarkup(rowsCounter, columnId, dataKey, initialColor, isReadonly);
			rowsCounter++;
			return colorPickerMarkup;
		}

		/// <summary>
		/// The number argument makes element ids unique per cell; the data key is emitted only when
		/// it parses as a Guid, otherwise as an empty string.
		/// </summary>
		private static string RendererColorPickerMarkup(int number, string columnId, object dataKey, string initialColor, bool isReadonly)
		{
			string key = string.Empty;
			Guid guid;
			if (dataKey != null && Guid.TryParse(dataKey.ToString(), out guid))
			{
				key = guid.ToString();
			}
			// Doubled braces survive String.Format as literal script braces; the "CDATA=" prefix
			// is removed later when proceedCDataTag is set.
			return String.Format(
			@"CDATA=<table cellpadding='0' id='colorSelectionTable{0}' cellspacing='0' style='width:100%; height:100%'>
				<tr>
					<td>
						<div style='border: 1px solid #CCCCCC;'>
							<div id='ColorView{0}' style='height: 18px; width: 18px; border: 1px solid #F0F0F0; {3}'></div>
						</div>
					</td>
					<td width='100%'>
					<input name='SelectedColorTxt{0}'{4} id='SelectedColorTxt{0}' onkeydown=""if (key() == 13 /* Enter */) {{ changeColor('SelectedColorTxt{0}','ColorView{0}', '{1}', '{5}'); }}"" onchange=""changeColor('SelectedColorTxt{0}','ColorView{0}', '{1}', '{5}');"" value='{2}' class='gridInput' type='text' />
					</td>
					<td>
						<input id='ColorBtn0'{4} onclick=""selectColor('ColorView{0}', 'SelectedColorTxt{0}', 'colorSelectionTable{0}', '{1}', '{5}')"" type='button'
							value='...' class='gridButton'/>
					</td>
				</tr>
			</table>",
				number,
				columnId,
				initialColor,
				string.Format("background-color: {0};", initialColor),
				isReadonly ? " disabled" : string.Empty,
				key);
		}

		private static string RenderImagePickerControlMarkup(BasicGrid grid, int rowIndex, int columnIndex, object dataKey,
			string columnName, string initialLink, bool isReadonly, string imageSize, ref int rowsCounter)
		{
			string cellId = string.Format("{0}_rc_{1}_{2}", grid.ClientID.Replace("_", "x"), rowIndex, columnIndex);
			string imagePickerMarkup = RendererImagePickerMarkup(cellId, columnName, dataKey, initialLink, isReadonly, imageSize);
			rowsCounter++;
			return imagePickerMarkup;
		}

		/// <summary>
		/// Renders control html tags, attached to cell id, for image selector
		/// </summary>
		/// <param name="cellId">Cell id</param>
		/// <param name="columnName"></param>
		/// <param name="initialLink">Current link value (path) for cell</param>
		/// <param name="isReadonly"></param>
		/// <param name="imageSize"></param>
		/// <param name="dataKey"></param>
		/// <returns>Text representation (tags) for control</returns>
		private static string RendererImagePickerMarkup(string cellId, string columnName, object dataKey,
			string initialLink, bool isReadonly, string imageSize)
		{
			// Only Guid data keys are passed to the client, where changeImageLink uses them to
			// find the row again after sorting.
			string key = string.Empty;
			Guid guid;
			if (dataKey != null && Guid.TryParse(dataKey.ToString(), out guid))
			{
				key = guid.ToString();
			}
			List<string> dialogParameters = new List<string>();
			dialogParameters.Add(string.Format("{0}={1}", "contextProvider", typeof(IconSelectorContextProvider).FullName));
			if (!string.IsNullOrEmpty(imageSize))
			{
				// The size is JavaScript-encoded because it ends up inside a dialogParameters
				// attribute joined with "&".
				dialogParameters.Add(string.Format("{0}={1}", "context", imageSize.JavaScriptStringEncode()));
			}
			return string.Format(
@"CDATA=<table cellpadding='0' id='{0}_imageSelectionTable' class='imageLink{3}SelectionTable' cellspacing='0' style='width: 100%; height: 100%;'>
					<tr>
						<td>
							<div style='border: 1px solid #CCCCCC; background-color: white;'>
								<div style='height: 18px; width: 18px; overflow: hidden; border: 1px solid #F0F0F0;'>
									<img id='{0}_previewImageIcon' class='previewImageIcon' src='{1}' />
								</div>								
							</div>
						</td>
						<td style='width: 100%;'>
							<input type='text' id='{0}_SelectedLinkTxt' name='{0}_SelectedLinkTxt' readonly cellId='{0}' value='{1}' dataKeyGuid='{5}' class='gridInput' onchange='changeImageLink(this);' style='cursor: default;' />
						</td>
						<td>
							<input id='{0}_SelectBtn'{2} onclick='SPS.ImageSelector.SelectImageSimple(this);' type='button' dialogParameters='{4}' value='...' class='gridButton' imageNameTxtId='{0}_SelectedLinkTxt' />
						</td>
					</tr>
				</table>", cellId, HttpUtility.HtmlEncode(initialLink), isReadonly ? " disabled" : string.Empty, columnName, string.Join("&", dialogParameters.ToArray()), key);
		}

		/// <summary>
		/// Accepts "#RGB" or "#RRGGBB" in either case; the caller must pass a non-empty string,
		/// since s[0] throws on an empty one.
		/// </summary>
		private static bool IsHexColor(string s)
		{
			return s[0] == '#' &&
				(s.Length == 4 || s.Length == 7) &&
				s.Substring(1).ToCharArray().All(ch => (ch >= '0' && ch <= '9') ||
					(ch >= 'a' && ch <= 'f') || (ch >= 'A' && ch <= 'F'));
		}

		#endregion

		#region Supportive Methods

		public static void RenderToolbarRowKeyDownScript(Control gridContainer, BasicGrid grid)
		{
			// The key includes the container's ClientID so each container registers its script
			// once, however often this is called.
			gridContainer.Page.ClientScript.RegisterClientScriptBlock(gridContainer.GetType(),
				"BaseGridOnKeyDownGridRow_" + gridContainer.ClientID, RowKeyDownScript);
			grid.DisplayLayout.ClientSideEvents.KeyDownHandler = "OnKeyDownGridRow";
		}

		public static void RenderToolbarTitle(BasicToolbar toolbar, string title)
		{
			// Reuses an existing "Title" label so repeated calls update the text rather than
			// insert a second title.
			TBLabel header = toolbar.Items.FromKeyLabel("Title");
			if (header == null)
			{
				header = new TBLabel(title) { Key = "Title", ToolTip = title };
				// The title always goes first, and a toolbar with no width is stretched to 100% so
				// the title cell can fill the space.
				toolbar.Items.Insert(0, header);
				if (toolbar.Width.IsEmpty)
				{
					toolbar.Width = Unit.Percentage(100);
				}
			}
			else
			{
				header.Text = title;
				header.ToolTip = title;
			}
			header.DefaultStyle.CssClass = "GridToolbarTitle";
			header.DefaultStyle.Width = Unit.Percentage(100);
		}

		/// <summary>
		/// Creates buttons for BasicToolbar by a ToolbarButtons object
		/// </summary>
		public static void RenderToolbarButtons(BasicToolbar toolbar, ToolbarButtons buttons)
		{
			if (buttons == null) return;
			for (int i = 0; i < buttons.Titles.Length; i++)
			{
				// Hidden buttons are skipped entirely, so they are never added to the toolbar.
				if (!buttons.Visibilities[i]) continue;
				RenderToolbarButton(toolbar, buttons.Titles[i], buttons.Keys[i],
					buttons.Images[i], buttons.Widths[i], buttons.Tags[i]);
			}
		}

		public static void RenderToolbarAddDeleteButtons(BasicToolbar toolbar, string addButtonKey, string deleteButtonKey, bool addButtonEnabled, bool deleteButtonEnabled, string tag)
		{
			RenderToolbarButton(toolbar, GRM.GetString("Add"),
				addButtonKey, "/SPS/Images/Icons/16x16/Add.png", tag, -1).Enabled = addButtonEnabled;
			RenderToolbarButton(toolbar, GRM.GetString("Delete"),
				deleteButtonKey, "/SPS/Images/Icons/16x16/Delete.png", tag, -1).Enabled = deleteButtonEnabled;
		}

		/// <summary>
		/// Creates toolbar-button with spectified settings
		/// </summary>
		/// <param name="toolbar">Toolbar</param>
		/// <param name="title">Button caption</param>
		/// <param name="key">Button key</param>
		/// <param name="image">Button image</param>
		/// <param name="width">Button width. If specified as -1 then default width will be used (30 pixel)</param>
		/// <param name="tag">Just message to client side method</param>
		/// <param name="position"></param>
		public static TBarButton RenderToolbarButton(BasicToolbar toolbar, string title, string key, string image, int width, string tag, int position)
		{
			var button = new TBarButton();
			// An out-of-range or negative position appends the button at the end instead of
			// throwing.
			if (position >= 0 && toolbar.Items.Count > position)
			{
				toolbar.Items.Insert(position, button);
			}
			else
			{
				toolbar.Items.Add(button);
			}
			button.Key = key;
			// A button without an image shows its title as text; image becomes empty so the lookup
			// below has a non-null string.
			if (string.IsNullOrEmpty(image))
			{
				button.Text = title;
				image = string.Empty;
			}
			button.Image = image;
			button.Tag = tag;
			button.DefaultStyle.CssClass = "GridToolbarButton";
			button.HoverStyle.CssClass = "GridToolbarButtonHover";
			button.SelectedStyle.CssClass = "GridToolbarButtonSelected";
			string disabledImage;
			// Known images get a matching disabled icon; any other image is reused as its own
			// disabled image.
			if (!DefaultDisabledImages.TryGetValue(image.ToLowerInvariant(), out disabledImage))
			{
				disabledImage = image;
			}
			button.DisabledImage = disabledImage;
			button.DefaultStyle.BorderWidth = Unit.Pixel(0);
			// -1 selects the 30 pixel default; any other value, including 0, is used as an exact
			// pixel width.
			button.DefaultStyle.Width = width == -1 ? DefaultButtonWidth : Unit.Pixel(width);
			button.ToolTip = title;
			return button;
		}

		public static TBarButton RenderToolbarButton(BasicToolbar toolbar, string title, string key, string image, int width, string tag)
		{
			return RenderToolbarButton(toolbar, title, key, image, width, tag, -1);
		}

		/// <summary>
		/// Creates toolbar-button with spectified settings
		/// </summary>
		/// <param name="toolbar">Toolbar</param>
		/// <param name="title">Button caption</param>
		/// <param name="key">Button key</param>
		/// <param name="image">Button image</param>
		/// <param name="tag">Just message to client side method</param>
		/// <param name="position"></param>
		public static TBarButton RenderToolbarButton(BasicToolbar toolbar, string title, string key, string image, string tag, int position)
		{
			return RenderToolbarButton(toolbar, title, key, image, -1, tag, position);
		}

		/// <summary>
		/// Render the common links group for child grid
		/// </summary>
		/// <param name="gridContainer">Grid's container</param>
		/// <param name="grid">Grid, which references will be used to link with other child grids</param>
		/// <param name="toolbar">Toolbar, associated with child grid</param>
		public static void RenderToolbarReferenceScript(Control gridContainer, BasicGrid grid, BasicToolbar toolbar)
		{
			string markup = string.Format(@"<script lang='jscript'>var {0}_ToolbarReference = {{id:'{1}'}}; " +
				"var g_hasUpdateGridToolbarHandle = true;</script>", grid.ClientScriptID, toolbar.ClientID);
			gridContainer.Page.ClientScript.RegisterClientScriptBlock(gridContainer.GetType(),
				"BaseGridToolbarReference_" + gridContainer.ClientID, markup);
			// The grid's layout handler must match the client function that reads the
			// {gridId}_ToolbarReference variable declared above.
			grid.DisplayLayout.ClientSideEvents.InitializeLayoutHandler = "InitializeLayoutHandler";
		}

		#endregion

		#region Specification Methods

		/// <summary>
		/// Method for validation and config color picker column
		/// </summary>
		/// <param name="column">Grid column</param>
		public static void SpecifyColorColumnSettings(UltraGridColumn column)
		{
			if (column == null) return;
			// Custom type with encoding off is needed because cell values hold raw picker markup.
			column.Type = ColumnType.Custom;
			column.HTMLEncodeContent = false;
			column.DefaultValue = "SCRIPT=attach"; // Default value for generate client-side handlers
			BasicGrid grid = column.Band.Grid as BasicGrid;
			if (grid != null)
			{
				// The key() helper is called by the picker's Enter-key handler and covers both
				// event models.
				grid.Page.ClientScript.RegisterClientScriptBlock(grid.GetType(), "ColorColumnSettings" + grid.ClientID, "function key(e) { return e ? e.which : event.keyCode; }", true);
			}
		}

		/// <summary>
		/// Define color picker control for specified column for specified row
		/// </summary>
		/// <param name="column">Initialized column</param>
		/// <param name="row">Row</param>
		/// <param name="rowView">Row from data source, containing initial color value</param>
		/// <param name="isReadOnly">Flag indicated should be rendered in read only mode</param>
		/// <param name="proceedCDataTag"></param>
		/// <param name="rowsCounter">Rows counter. Value should be increased after each render cell routines</param>
		public static void RenderColorColumnCell(UltraGridColumn column, UltraGridRow row, DataRowView rowView, bool isReadOnly,
			bool proceedCDataTag, ref int rowsCounter)
		{
			if (column == null || rowView == null) return;
			var initialColor = Convert.ToString(rowView[column.BaseColumnName]);

			RenderColorColumnCell(column, row, initialColor, isReadOnly, proceedCDataTag, ref rowsCounter);
		}

		/// <summary>
		/// Define color picker control for specified column for specified row
		/// </summary>
		/// <param name="column">Initialized column</param>
		/// <param name="row">Row</param>
		/// <param name="initialColor">Initial color, assigned to column</param>
		/// <param name="isReadOnly">Flag indicated should be rendered in read only mode</param>
		/// <param name="proceedCDataTag"></param>
		/// <param name="rowsCounter">Rows counter. Value should be increased after each render cell routines</param>
		public static void RenderColorColumnCell(UltraGridColumn column, UltraGridRow row, string initialColor, bool isReadOnly,
			bool proceedCDataTag, ref int rowsCounter)
		{
			if (column == null || row == null) return;
			UltraGridCell cell = row.Cells[column.Index];
			// Colors are normalised first, so an unknown or empty value shows the default empty
			// color.
			string htmlControl = RenderColorPickerControlMarkup(column.Band.Grid as BasicGrid, cell.Row.Index, cell.Column.Index,
				cell.Row.DataKey, EncodeColor(initialColor), isReadOnly, ref rowsCounter);
			cell.Value = htmlControl;
			if (proceedCDataTag)
			{
				// Reads the value back from the cell rather than the local string, so whatever the
				// cell stores is what gets checked.
				htmlControl = cell.Value as string;
				if (!string.IsNullOrEmpty(htmlControl) && htmlControl.StartsWith("CDATA="))
				{
					// Strips the six-character "CDATA=" prefix so Text holds plain markup.
					cell.Text = htmlControl.Substring(6);
				}
			}
			cell.AllowEditing = AllowEditing.CurrentRow;
		}

		public static string EncodeColor(string color)
		{
			// Empty input and anything not recognised as hex or a known color name both yield
			// EmptyColor.
			if (string.IsNullOrEmpty(color))
			{
				return EmptyColor;
			}
			if (color.StartsWith(ColorSysPrefix))
			{
				// Turns "0xFF112233" into "#112233"; a longer or malformed value fails IsHexColor
				// and falls to EmptyColor.
				color = color.Replace(ColorSysPrefix, "#");
				if (IsHexColor(color))
				{
					return color.ToUpper();
				}
			}
			else
			{
				if (IsHexColor(color))
				{
					return color.ToUpper();
				}
				// Named colors resolve through their ARGB value; the last six hex digits drop
				// alpha, e.g. "Red" gives "ff0000" and then "#FF0000".
				Color c = Color.FromName(color);
				if (c.IsKnownColor)
				{
					string colorName = Color.FromArgb(c.ToArgb()).Name;
					if (colorName.Length > 6)
					{
						colorName = colorName.Substring(colorName.Length - 6);
					}
					return "#" + colorName.ToUpper();
				}
			}
			return EmptyColor;
		}

		public static string DecodeColor(string color)
		{
			// Values already containing "#" are used as is; others are normalised first, so "Red"
			// gives "0xFFFF0000".
			if (!color.Contains("#"))
			{
				color = EncodeColor(color);
			}
			return color.Replace("#", ColorSysPrefix);
		}

		public static void SpecifyImageLinkColumnSettings(UltraGridColumn column, Control gridContainer)
		{
			SpecifyImageLinkColumnSettings(column, gridContainer, ImageSize, true);
		}

		/// <summary>
		/// Validation and config image link (popup selector) control for specified column
		/// </summary>
		/// <param name="column">Grid column</param>
		/// <param name="imageSize"></param>
		/// <param name="gridContainer"> </param>
		/// <param name="asyncEvents">Flag indicating that grid is used in async mode and is refreshed by some AJAX events</param>
		public static void SpecifyImageLinkColumnSettings(UltraGridColumn column, Control gridContainer, string imageSize, bool asyncEvents)
		{
			if (column == null) return;
			column.Type = ColumnType.Custom;
			column.HTMLEncodeContent = false;
			column.DefaultValue = "SCRIPT=AttachNewImageToGridCell"; // Default value for generate client-side handlers
			// Builds a template row whose placeholder id "#_rc_#_#" the client replaces with the
			// real cell id when a new row is attached.
			string controlRows = RendererImagePickerMarkup("#_rc_#_#", column.BaseColumnName, Guid.Empty, EmptyImageLink, false, imageSize);
			// Removing line breaks and tabs keeps the markup valid inside the double-quoted string
			// literal of the script.
			controlRows = controlRows.Substring("CDATA=".Length).Replace(Environment.NewLine, string.Empty).Replace('\t', ' ');
			// Collapses runs of spaces until the length stops changing, since one Replace pass
			// only halves each run.
			for (int previousLength = -1; controlRows.Length != previousLength; controlRows = controlRows.Replace("  ", " "), previousLength = controlRows.Length)
			{ }

			const string scriptTemplate =
			@"
			function changeImageLink(e) {{
				var el = $(e);				

				var cellId = el.attr('cellId');
				var dataKey = el.attr('dataKeyGuid');

				$('#' + cellId + '_previewImageIcon').attr('src', el.val());

				var cell = igtbl_getCellById(cellId);
				// Find correct cell by specified dataKey because after grid sorting objects changed
				var correctRow = igtbl_getRowByGridIdAndDataKey(cell.Row.gridId, dataKey);
				var correctCell = correctRow.cells[cell.Index];
				var oldMarkUp = correctCell.Element.innerHTML;
				correctCell.setValue(el.val());
				correctCell.Element.innerHTML = oldMarkUp;

			}}
			function AlignImageLink{1}TextBoxes(width) {{
				$('table.imageLink{1}SelectionTable input[type=text]').width(width - 39);
			}}
			function AttachNewImageToGridCell(gridId, cellId) {{
				var cell = igtbl_getCellById(cellId);
				cell.setEditable(false);
				cell.setValue('{3}');
				cell.Element.innerHTML = ""{4}"".replace(/#_rc_#_#/gi, cellId);
				var width = $(cell.Column.Element).width();
				eval('AlignImageLink' + cell.Column.Key + 'TextBoxes(' + width + ')');
			}}

			function InitImageLink{1}Align() {{
				var grid = igtbl_getGridById('{0}');
				if (grid == null) return;

				var column = grid.Bands[0].getColumnFromKey('{1}');
				if (column == null) return;

				var element = $(column.Element);
				AlignImageLink{1}TextBoxes(element.width());
				$(element).resize(function () {{
					AlignImageLink{1}TextBoxes($(this).width());
				}});
			}}
			$(function () {{
				if (1 == {2}) {{
					Sys.WebForms.PageRequestManager.getInstance().add_pageLoaded(InitImageLink{1}Align);
				}} else {{
					InitImageLink{1}Align();
				}}
			}});";
			// The argument order must match placeholders {0} to {4} in the template; asyncEvents
			// picks whether alignment waits for each AJAX page load.
			string script = string.Format(scriptTemplate, column.Band.Grid.ClientID, column.BaseColumnName, asyncEvents ? "1" : "0", EmptyImageLink, controlRows);
			// Registered once per container and column, so each image-link column in a container
			// gets its own script block.
			gridContainer.Page.ClientScript.RegisterClientScriptBlock(gridContainer.GetType(), "AlignImageLinkTextBoxes" + gridContainer.ClientID + "_" + column.BaseColumnName, script, true);
		}

		/// <summary>
		/// Define image link (popup selector) control for specified column for specified row
		/// </summary>
		/// <param name="column">Initialized column</param>
		/// <param name="row">Row</param>
		/// <param name="rowView">Row from data source, containing initial link (path) value</param>
		/// <param name="isReadOnly">Flag indicated should be rendered in read only mode</param>
		/// <param name="proceedCDataTag"></param>
		/// <param name="rowsCounter">Rows counter. Value should be increased after each render cell routines</param>
		public static void RenderImageLinkColumnCell(UltraGridColumn column, UltraGridRow row, DataRowView rowView, bool isReadOnly,
			bool proceedCDataTag, ref int rowsCounter)
		{
			RenderImageLinkColumnCell(column, row, rowView, isReadOnly, ImageSize, proceedCDataTag, ref rowsCounter);
		}

		/// <summary>
		/// Define image link (popup selector) control for specified column for specified row
		/// </summary>
		/// <param name="column">Initialized column</param>
		/// <param name="row">Row</param>
		/// <param name="rowView">Row from data source, containing initial link (path) value</param>
		/// <param name="isReadOnly">Flag indicated should be rendered in read only mode</param>
		/// <param name="imageSize"></param>
		/// <param name="proceedCDataTag"></param>
		/// <param name="rowsCounter">Rows counter. Value should be increased after each render cell routines</param>
		public static void RenderImageLinkColumnCell(UltraGridColumn column, UltraGridRow row,
			DataRowView rowView, bool isReadOnly, string imageSize, bool proceedCDataTag, ref int rowsCounter)
		{
			if (column == null || rowView == null) return;
			var initialLink = Convert.ToString(rowView[column.BaseColumnName]);
			RenderImageLinkColumnCell(column, row, initialLink, isReadOnly, imageSize, proceedCDataTag, ref rowsCounter);
		}

		/// <summary>
		/// Define image link (popup selector) control for specified column for specified row
		/// </summary>
		/// <param name="column">Initialized column</param>
		/// <param name="row">Row</param>
		/// <param name="initialLink">Initial link (path) value for column</param>
		/// <param name="isReadOnly">Flag indicated should be rendered in read only mode</param>
		/// <param name="proceedCDataTag"></param>
		/// <param name="rowsCounter">Rows counter. Value should be increased after each render cell routines</param>
		public static void RenderImageLinkColumnCell(UltraGridColumn column,
			UltraGridRow row, string initialLink, bool isReadOnly, bool proceedCDataTag, ref int rowsCounter)
		{
			RenderImageLinkColumnCell(column, row, initialLink, isReadOnly, ImageSize, proceedCDataTag, ref rowsCounter);
		}

		/// <summary>
		/// Define image link (popup selector) control for specified column for specified row
		/// </summary>
		/// <param name="column">Initialized column</param>
		/// <param name="row">Row</param>
		/// <param name="initialLink">Initial link (path) value for column</param>
		/// <param name="isReadOnly">Flag indicated should be rendered in read only mode</param>
		/// <param name="imageSize"></param>
		/// <param name="proceedCDataTag"></param>
		/// <param name="rowsCounter">Rows counter. Value should be increased after each render cell routines</param>
		public static void RenderImageLinkColumnCell(UltraGridColumn column, UltraGridRow row, string initialLink,
			bool isReadOnly, string imageSize, bool proceedCDataTag, ref int rowsCounter)
		{
			if (column == null || row == null) return;
			UltraGridCell cell = row.Cells[column.Index];
			// An empty link is replaced by the placeholder icon so the selector always has an
			// image to show.
			if (string.IsNullOrEmpty(initialLink))
			{
				// image should be replaced to default, otherwise empty for image selector would not be set
				initialLink = EmptyImageLink;
			}
			string htmlControl = RenderImagePickerControlMarkup(column.Band.Grid as BasicGrid, cell.Row.Index,
				cell.Column.Index, cell.Row.DataKey, cell.Column.BaseColumnName, initialLink, isReadOnly, imageSize, ref rowsCounter);
			cell.Value = htmlControl;
			if (proceedCDataTag)
			{
				htmlControl = cell.Value as string;
				if (!string.IsNullOrEmpty(htmlControl) && htmlControl.StartsWith("CDATA="))
				{
					cell.Text = htmlControl.Substring(6);
				}
			}
			cell.AllowEditing = AllowEditing.CurrentRow;
		}

		public static void LoadDropDownColumnValueListItems(UltraGridColumn column, Dictionary<object, string> items)
		{
			// Existing items are cleared first so repeated loads do not duplicate entries; display
			// text is HTML-encoded, values are not.
			column.ValueList.ValueListItems.Clear();
			foreach (KeyValuePair<object, string> item in items)
			{
				column.ValueList.ValueListItems.Add(item.Key, item.Value.HtmlEncode());
			}
		}

		#endregion
	}
}
