/*
 * Serves a progress popup whose title is stored on the popup itself and whose description is kept
 * in view state. The description is copied into the description cell at prerender, so the last
 * value set before rendering is the one shown. RegisterScripts creates a
 * talnerex.ProgressAnimationPopup in a global variable named after this control's ID, passing it
 * the client IDs of the popup and the description cell.
 */
using System;
using System.Web.UI.HtmlControls;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;


namespace talnerex.Portal.UI.UserControls
{
    /// <summary>
    /// Progress popup whose header and description text are set on the server. The browser side is
    /// handled by talnerex.ProgressAnimationPopup.
    /// </summary>
    public class ProgressAnimation : BaseUserControl, IProgressAnimation
    {
        protected Popup progressAnimationPopup;
        protected HtmlTableCell descriptionContainer;
        protected HtmlTable mainTable;

        public override HtmlTable MainTableControl
        {
            get
            {
                return mainTable;
            }
        }

        public string PopupID
        {
            get
            {
                return progressAnimationPopup.ID;
            }
        }

        public string HeaderText
        {
            get
            {
                // HeaderText is not kept in this control's view state; it reads and writes the
                // popup's own property.
                return this.progressAnimationPopup.HeaderText;
            }
            set
            {
                this.progressAnimationPopup.HeaderText = value;
            }
        }

        public string Description
        {
            get
            {
                // Reads as an empty string until a description has been set.
                return this.ViewState["Description"] is string ? (string)this.ViewState["Description"] : string.Empty;
            }
            set
            {
                this.ViewState["Description"] = value;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // InnerText HTML-encodes the text, so any markup in the description is shown
            // literally.
            this.descriptionContainer.InnerText = this.Description;

            base.OnPreRender(e);
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/UserControls/ProgressAnimation.js"));

            string scriptBlock =
                string.Format(
                @"var {0} = new talnerex.ProgressAnimationPopup('{1}', '{2}');",
                this.ID, this.progressAnimationPopup.ClientID, this.descriptionContainer.ClientID);

            PageHelper.RegisterStartupJS(this.Page, "ProgressBarVariables", scriptBlock);
        }
    }
}
