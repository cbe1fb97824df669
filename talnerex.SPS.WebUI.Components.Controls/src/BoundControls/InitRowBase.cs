/*
 * Base for per-row grid decorators. The text of a row's key cell is looked up in a pickup
 * dictionary, and a non-empty mapped value is handed to PrepareRow, which subclasses override to
 * change the row.
 */
using System;
using System.Collections.Generic;
using Infragistics.WebUI.UltraWebGrid;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    internal class InitRowBase
    {
        protected UltraGridRow Row;
        protected string Key;
        protected IDictionary<string, string> PickupValues;

        public InitRowBase(UltraGridRow row, string key, IDictionary<string, string> pickupValues)
        {
            Row = row;
            Key = key;
            PickupValues = pickupValues;
        }

        public void InitRow()
        {
            if (!String.IsNullOrEmpty(Key))
            {
                // The key cell is named after Key; for example, Key "Status" reads the cell
                // "Status__Value". An empty Key skips all work.
                UltraGridCell cell = Row.Cells.FromKey(Key + "__Value");
                if (cell != null && !String.IsNullOrEmpty(cell.Text) &&
                    PickupValues.ContainsKey(cell.Text) && !String.IsNullOrEmpty(PickupValues[cell.Text]))
                {
                    PrepareRow(PickupValues[cell.Text]);
                }

            }
            
        }

        /// <summary>
        /// Does nothing here, so a plain InitRowBase leaves the row unchanged.
        /// </summary>
        protected virtual void PrepareRow (string value) 
        {}
    }
}
