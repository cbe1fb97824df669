/*
 * A panel filled from markup. Its Grid property scans Controls in order and returns the first
 * direct child that is a BasicGrid.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.WebUI.Components.Controls.Grids;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public class GridTemplate : Panel
    {
        public BasicGrid Grid
        {
            get
            {
                foreach (Control ctrl in this.Controls)
                {
                    if (ctrl is BasicGrid)
                        return (BasicGrid)ctrl;
                }
                // Throws when no direct child is a BasicGrid. Grids nested deeper are not found.
                throw new ArgumentNullException("Grid");
            }
        }

    }
}
