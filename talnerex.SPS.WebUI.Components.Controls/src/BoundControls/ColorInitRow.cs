/*
 * Colors a grid row's text from its pickup value. The value is parsed as a base-16 integer and
 * used as a packed ARGB color.
 */
using System;
using System.Collections.Generic;
using Infragistics.WebUI.UltraWebGrid;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    internal class ColorInitRow : InitRowBase
    {
        public ColorInitRow(UltraGridRow row, string key, IDictionary<string, string> pickupValues) : base(row, key, pickupValues)
        { }

        protected override void PrepareRow(string value)
        {
            Row.Style.ForeColor = System.Drawing.Color.FromArgb(Convert.ToInt32(value, 16));            
        }
    }
}
