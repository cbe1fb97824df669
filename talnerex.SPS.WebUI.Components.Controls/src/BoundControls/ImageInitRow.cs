/*
 * Shows a pickup image in a grid row. The mapped value becomes the src of an img tag that is
 * placed in the row's ImagePickup cell, and that cell's column is centered.
 */
using System;
using System.Collections.Generic;
using Infragistics.WebUI.UltraWebGrid;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    internal class ImageInitRow : InitRowBase
    {
        public ImageInitRow(UltraGridRow row, string key, IDictionary<string, string> pickupValues) : base(row, key, pickupValues)
        { }

        protected override void PrepareRow(string value)
        {
            if (String.IsNullOrEmpty(value)) return;
            
            // If the row has no ImagePickup cell, nothing changes.
            UltraGridCell c = Row.Cells.FromKey("ImagePickup");
            if (c != null)
            {
                // Alignment is set on the column's cell style, so it applies to the whole column
                // and not just this row.
                if (c.Column.CellStyle.HorizontalAlign != System.Web.UI.WebControls.HorizontalAlign.Center)
                    c.Column.CellStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
                c.Value = String.Format("<img src={0} />", value);
            }            
        }
    }
}
