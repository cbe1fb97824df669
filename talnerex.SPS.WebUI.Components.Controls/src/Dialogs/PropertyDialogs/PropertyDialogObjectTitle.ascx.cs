/*
 * Title control for a property dialog; it exposes its icon and title elements and, during init,
 * appends a table cell holding a new DataNavigator to the page's title row.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Components.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
	/// <summary>
	///		Zusammenfassung für PropertyDialogObjectTitle.
	/// </summary>
    [ParseChildren(true)]
	public class PropertyDialogObjectTitle : BaseUserControl
	{
        protected HtmlImage _dialogIcon;
        protected HtmlGenericControl _dialogTitle;

        public HtmlImage DialogIcon
        {
            get
            {
                return this._dialogIcon;
            }
        }

        public HtmlGenericControl DialogTitle
        {
            get
            {
                return this._dialogTitle;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // The row is matched by part of its ID anywhere in the page. If no row is found,
            // nothing is added; if the match is not an HtmlTableRow, the cast throws an
            // InvalidCastException.
            HtmlTableRow row = (HtmlTableRow)this.Page.FindControlByPartOfIdRecursive("PropertyDialogObjectTitleRow");
            if(row != null)
            {
                HtmlTableCell detailCell = new HtmlTableCell();
                detailCell.Attributes["class"] = "PropertyDialogDataNavigatorContainer";
                detailCell.Controls.Add(new DataNavigator());
                row.Cells.Add(detailCell);
            }

            base.OnInit (e);
        }

	}
}
