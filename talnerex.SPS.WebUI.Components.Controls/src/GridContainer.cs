/*
 * Lays out a toolbar and a grid as a two-row table that fills its space. Both come from
 * declarative templates: the Grid and ToolBar properties fetch them from GridTemplate and
 * ToolBarTemplate on first access and cache them. OnInit sizes the grid, hides its group-by box,
 * puts the toolbar in a 24-pixel top row and puts the grid in a bottom row that fills the rest.
 * When the toolbar has an ExportExcel button, OnInit wires it to the grid and registers the client
 * click handler. Title and the button lookups work through toolbar item keys.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebToolbar;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.Toolbars;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls
{
    /// <summary>
    /// ParseChildren(true) makes inner markup elements set properties. This is how the GridTemplate
    /// and ToolBarTemplate panels get filled from markup.
    /// </summary>
    [ParseChildren(true)]
    public class GridContainer : Table
    {
        private BasicGrid _grid;
        private BasicToolbar _toolbar;
        private GridTemplate _gridTemplate = new GridTemplate();
        private ToolBarTemplate _toolbarTemplate = new ToolBarTemplate();
        private bool _showExcelButton;

        public GridContainer()
        {
            Width = Unit.Percentage(100);
            Height = Unit.Percentage(100);

            CellPadding = 0;
            CellSpacing = 0;
        }

        public GridTemplate GridTemplate
        {
            get { return _gridTemplate; }
            set { _gridTemplate = value; }
        }

        public ToolBarTemplate ToolBarTemplate
        {
            get { return _toolbarTemplate; }
            set { _toolbarTemplate = value; }
        }

        public BasicGrid Grid
        {
            get
            {
                // Cached after the first read. GridTemplate.Grid throws if the template holds no
                // BasicGrid, so the template must be filled before this is used.
                return _grid ?? (_grid = GridTemplate.Grid);
            }
        }

        public BasicToolbar ToolBar
        {
            get
            {
                // Cached on the first read. Replacing ToolBarTemplate afterwards does not change
                // the cached toolbar.
                return _toolbar ?? (_toolbar = ToolBarTemplate.ToolBar); 
            }
        }

        public string Title
        {
            get 
            { 
                // Returns an empty string, not null, when the toolbar has no items. Setting the
                // title is ignored in that case.
                return TitleLabel != null ? TitleLabel.Text : string.Empty; 
            }
            set 
            { 
                if (TitleLabel != null) 
                    TitleLabel.Text = value; 
            }
        }

        protected TBLabel TitleLabel
        {
            get
            {
                if (ToolBar != null && ToolBar.Items.Count > 0)
                    return (TBLabel)ToolBar.Items.FromKeyLabel("Title");
                return null;
            }
        }

        protected TBarButton ExcelButton
        {
            get
            {
                if (ToolBar != null && ToolBar.Items.Count > 0)
                    return (TBarButton)ToolBar.Items.FromKeyButton("ExportExcel");
                return null;
            }
        }

        public bool ShowExcelButton
        {
            get { return _showExcelButton; }
            set { _showExcelButton = value; }
        }

        protected override void OnInit(EventArgs e)
        {
            // With a fixed table layout, column widths do not depend on cell content.
            Style["TABLE-LAYOUT"] = "fixed";

            Grid.Width = Unit.Percentage(100);
            Grid.Height = Unit.Percentage(100);

            Grid.DisplayLayout.GroupByBox.Hidden = true;

            ToolBar.CssClass = "GridToolBar";

            // Add toolbar row
            var toolbarRow = new TableRow();
            var toolbarCell = new TableCell();

            toolbarCell.Width = Unit.Percentage(100);
            toolbarCell.Height = Unit.Pixel(24);
            toolbarCell.CssClass = "gridExToolBarCell";
            toolbarCell.Controls.Add(ToolBar);

            toolbarRow.Cells.Add(toolbarCell);
            Rows.Add(toolbarRow);

            // Add grid row
            var gridRow = new TableRow();
            gridRow.Height = Unit.Percentage(100);

            var gridCell = new TableCell();
            gridCell.Width = Unit.Percentage(100);
            gridCell.Height = Unit.Percentage(100);
            gridCell.CssClass = "gridExGridCell";
            gridCell.Controls.Add(Grid);
            
            gridRow.Cells.Add(gridCell);
            Rows.Add(gridRow);

            if (ExcelButton != null)
            {
                // The grid's client script ID is stored in the button's Tag. The button stays in
                // the toolbar but is hidden unless ShowExcelButton is true, so ShowExcelButton
                // must be set before OnInit to take effect.
                ExcelButton.Tag = Grid.ClientScriptID;
                ExcelButton.Visible = ShowExcelButton;

                ToolBar.ClientSideEvents.Click = "OnGridExToolbarClick";
                ScriptHelper.RegisterScriptFile("/SPS/Controls/GridContainer.js");
            }
        }

    }
}
