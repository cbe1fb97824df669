/*
 * Shows a computer's picture, named by the base class's ImageName value, inside the table that the
 * base reaches through MainTableControl.
 */
using System;
using talnerex.Portal.UI.Controls;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    public partial class ComputerGeneralInfo : BaseComputerUserControl
    {
        #region HTML-Controls

        protected System.Web.UI.HtmlControls.HtmlTable MainTable;
        protected System.Web.UI.WebControls.Image ComputerImage;

        #endregion

        #region Properties

        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get { return MainTable; }
        }

        #endregion

        #region Page Events

        protected override void OnInit(EventArgs e)
        {
            // Hooked to the page's PreRenderComplete so the image is set after every control's
            // PreRender has run.
            Page.PreRenderComplete += new EventHandler(PagePreRenderComplete);

            base.OnInit(e);
        }

        void PagePreRenderComplete(object sender, EventArgs e)
        {
            string imageName = GetValue("ImageName");
            if (!String.IsNullOrEmpty(imageName))
            {
                // For example, an ImageName of a.png becomes ~/Images/a.png, resolved against the
                // application root. An empty name leaves the image URL unchanged.
                ComputerImage.ImageUrl = ResolveUrl(String.Format("~/Images/{0}", imageName));
            }
        }

        #endregion
    }
}
