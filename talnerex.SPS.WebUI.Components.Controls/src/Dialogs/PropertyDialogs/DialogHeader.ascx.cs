/*
 * Header of a property dialog that exposes its icon, title element and control bar to the
 * containing page, and hides the icon just before rendering when the icon has no source.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>
    /// DialogHeader control displays dialog title and toolbar controls.
    /// </summary>
    [ParseChildren(true)]
    public class DialogHeader : BaseUserControl
    {

        #region variables

        protected HtmlImage _dialogIcon;
        protected HtmlGenericControl _dialogTitle;
        protected DlgControlBar _dlgControlBar;

        #endregion

        #region properties

        public HtmlImage DialogIcon
        {
            get
            {
                return _dialogIcon;
            }
        }

        public HtmlGenericControl DialogTitle
        {
            get
            {
                return _dialogTitle;
            }
        }

        public DlgControlBar DlgControlBar
        {
            get
            {
                return _dlgControlBar;
            }
        }


        #endregion

        protected override void OnPreRender(System.EventArgs e)
        {
            // This runs in PreRender, so a Src set by the page during load is taken into account.
            // A null or empty Src hides the image.
            DialogIcon.Visible = !string.IsNullOrEmpty(DialogIcon.Src);
            base.OnPreRender(e);
        }

    }
}
