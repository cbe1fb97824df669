/*
 * Dialog page that inherits all behavior from DlgBase, except that its constructor turns off
 * UseViewStateSerialization.
 */
using System.Web;
using talnerex.SPS.BizLayer;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.MsgExchange;
using talnerex.SPS.WebUI.Resources;
using Infragistics.WebUI.UltraWebGrid;

namespace talnerex.SPS.WebUI.Components.Forms
{
	public class SearchDlg : DlgBase 
	{
        public SearchDlg()
        {
            UseViewStateSerialization = false;
        }
	}
}
