/*
 * Renders one quick-start tile as a table, with an icon cell beside a title row and a description
 * row. The values are copied from a ContentItem when the tile is constructed. CreateChildControls
 * builds the rows and sets attributes that call client functions from QuickStartItem.js, which
 * OnPreRender registers. The caller's onClick script and the tabulator id travel to the client in
 * the custom attributes _onclick and _tabulatorId.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Security.Permissions;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.BizLayer.Client.Tabulators;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.BizLayer.Client;

namespace talnerex.SPS.WebUI.Components.Controls.Quickstart
{
    [DefaultProperty("Text"),
    ToolboxData("<{0}:QuickStartItem runat=server></{0}:InfoTable>")]
    public class QuickStartItem : Table
    {
        /// <summary>
        /// Set only in the constructor from item.Tabulator, so the tile requires a ContentItem that
        /// was filled from a tabulator.
        /// </summary>
        private readonly Guid _tabulatorId;
        private string _title;
        private string _description;
        private string _iconUrl;
        private string _onClick;
        private string _shortDescription;

      


        /// <summary>
        /// The image cell sits in the first row and spans all three rows, so the title and
        /// description rows, each holding one cell, appear to its right.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            CellPadding = 0;
            CellSpacing = 0;
            CssClass = "QuickStartItemContainer";
            // The real onclick calls QuickStartItemMouseClick with the table itself. The caller's
            // script is stored in _onclick and is not run directly by the click.
            Attributes.Add("onclick", "QuickStartItemMouseClick(this);");
            Attributes.Add("_onclick", OnClick);
            Attributes.Add("onmouseover", "QuickStartItemMouseOver(this);");
            Attributes.Add("onmouseout", "QuickStartItemMouseOut(this);");
            Attributes.Add("_tabulatorId", TabulatorId.ToString());
 

            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            cell.Controls.Add(GetImage(cell));
            row.Cells.Add(cell);
            Rows.Add(row);

            // The full Description becomes the tooltip on both the title and description cells, so
            // text shortened with an ellipsis can still be read in full on hover.
            string tooltip = Description;

            row = new TableRow();
            cell = new TableCell();
            cell.Controls.Add(GetTitle(cell,tooltip));
            row.Cells.Add(cell);
            Rows.Add(row);

            row = new TableRow();
            cell = new TableCell();           
            cell.Controls.Add(GetDescription(cell, tooltip));
            row.Cells.Add(cell);
            Rows.Add(row);
        }

        private Control GetDescription(TableCell cell, string toolTip)
        {         
            cell.VerticalAlign = VerticalAlign.Top;
            cell.CssClass = "QuickStartItemDescriptionContainer";
            cell.ToolTip = toolTip;

            HtmlGenericControl describtionLabel = new HtmlGenericControl("label");
            // Description is HTML-encoded before the ellipsis is added and the result is set as
            // InnerHtml, so any markup in it shows as text.
            describtionLabel.InnerHtml = StringFormatter.AddEllipsisCharecter(HtmlEncoder.HtmlEncode(Description));
            return describtionLabel;
        }

        private Control GetTitle(TableCell cell, string toolTip)
        {     
            cell.CssClass = "QuickStartItemTitleContainer";
            cell.ToolTip = toolTip;

            HtmlAnchor anchor = new HtmlAnchor();
            // InnerText leaves the title text to HtmlAnchor's encoding, and the anchor has no
            // href, so clicks go through the table's onclick.
            anchor.InnerText = Title;
            return anchor;
        }

        private Control GetImage(TableCell cell)
        {
             // Spans the title and description rows that follow.
             cell.RowSpan = 3;
             cell.HorizontalAlign = HorizontalAlign.Center;
             cell.VerticalAlign = VerticalAlign.Middle;
             cell.CssClass = "QuickStartItemImageContainer";

            System.Web.UI.WebControls.Image image = new System.Web.UI.WebControls.Image();
            image.ImageUrl = IconUrl;
            // Only the width is fixed at 48 pixels, so the browser scales the height to match.
            image.Width = Unit.Pixel(48);
            image.CssClass = "QuickStartItemImage";
            return image;
        }

        /// <summary>
        /// ShortDescription is copied here, but no cell in CreateChildControls renders it.
        /// </summary>
        public QuickStartItem(ContentItem item, string onClick)
        {
            _tabulatorId = item.Tabulator.TabulatorID;
            Title = item.Title;
            Description = item.Description;
            ShortDescription = item.ShortDescription;
            IconUrl = item.ImgPath;
            OnClick = onClick;
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string IconUrl
        {
            get { return _iconUrl; }
            set { _iconUrl = value; }
        }

        public string OnClick
        {
            get { return _onClick; }
            set { _onClick = value; }
        }

        public string ShortDescription
        {
            get { return _shortDescription; }
            set { _shortDescription = value; }
        }

        public Guid TabulatorId
        {
            get { return _tabulatorId; }
        }


        protected override void OnPreRender(EventArgs e)
        {
            // Registers the script during pre-render, so the functions named in the attributes are
            // available on the page.
            ScriptHelper.RegisterScriptFile("/SPS/Controls/Quickstart/QuickStartItem.js");
            base.OnPreRender(e);
        }
    }
}
