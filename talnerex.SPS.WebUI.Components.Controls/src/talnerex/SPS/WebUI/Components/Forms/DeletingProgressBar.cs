/*
 * Small popup that shows how far a background delete has got, using the process id in its query
 * string. It reads the stored percentage once on the server; below 100 it draws the two bar cells
 * and starts client-side polling, otherwise it closes itself.
 */
namespace talnerex.SPS.WebUI.Components.Forms
{
    using System;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using Ajax;
    using Valnonex.BizLogic.Common;
    using Valnonex.Contracts.Platform;
    using talnerex.SPS.Utility;

    /// <summary>
    /// Delitting progrtess bar.
    /// </summary>
    public class DeletingProgressBar : BaseWebForm
    {
        /// <summary>
        /// The completed bar.
        /// </summary>
        protected HtmlTableCell CompletedBar;
        /// <summary>
        /// The remained bar.
        /// </summary>
        protected HtmlTableCell RemainedBar;
        /// <summary>
        /// The percentage container.
        /// </summary>
        protected HtmlTableCell PercentageContainer;
        /// <summary>
        /// The cancel button.
        /// </summary>
        protected HtmlInputButton BtnCancel;

        /// <summary>
        /// Raises the <see cref="System.EventArgs"/> event.
        /// </summary>
        /// <param name="e"><see cref="System.EventArgs"/>Event arguments passed from webcontrol or webform infrastucture</param>
        protected override void OnPreRender(EventArgs e)
        {
            BaseDeleteActionForm.RegisterAjaxResources(Page);
            String processId = Request.QueryString["ProcessId"];
            // A missing ProcessId keeps this at 100, so the window simply closes.
            int progress = 100;
            if (!String.IsNullOrEmpty(processId))
            {
                try
                {
                    progress = BaseDeleteActionForm.GetProcessCompletionPercentage(processId);
                }
                catch (Exception ex)
                {
                    // A stored delete error is shown as an alert; setting progress to 0 also sends
                    // the page into the bar branch below.
                    progress = 0;
                    RegisterStartupAlert(ex);
                    RegisterWindowClose(false);
                }
            }
            if (progress < 100)
            {
	            Utility.RegisterTypeForAjax(typeof (BaseDeleteActionForm), Page);
                // The id is JavaScript-encoded before it is placed in the script, and the script
                // then calls UpdateProgressBar.
                ClientScript.RegisterStartupScript(typeof (DeletingProgressBar), "ProcessId", String.Format("var ProcessId = '{0}';UpdateProgressBar();", processId.JavaScriptStringEncode()), true);
                // For example, at 40 the completed cell and the label read "40%" and the remaining
                // cell gets 60%.
                PercentageContainer.InnerText = CompletedBar.Width = progress.ToString() + "%";
                RemainedBar.Width = (100 - progress).ToString() + "%";
            }
            else
            {
                Response.Write("<script>window.close();</script>");
                Response.Flush();
            }
            base.OnPreRender(e);
        }
    }
}
