/*
 * Panel that returns the first BasicToolbar among its direct child controls. When none exists, it
 * falls back to a default toolbar with an empty title and a single Excel-export button.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Toolbars;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public class ToolBarTemplate : Panel
    {
        public BasicToolbar ToolBar
        {
            get
            {
                foreach (Control control in Controls)
                {
                    if (control is BasicToolbar)
                    {
                        return (BasicToolbar)control;
                    }
                }
                // The fallback toolbar is not added to Controls, so each read of the property
                // without a child toolbar builds a new instance.
                return CreateDefaultToolBar();
            }
        }

        private static BasicToolbar CreateDefaultToolBar()
        {
            var toolbar = new BasicToolbar();

            SpsGridRenderer.RenderToolbarTitle(toolbar, string.Empty);
            SpsGridRenderer.RenderToolbarButton(toolbar, string.Empty, "ExportExcel", "/SPS/Images/XlsExport.png", -1, string.Empty);

            return toolbar;
        }
    }
}
