namespace talnerex.Portal.UI.Pages.Workplace
{
    /// <summary> Holds the popups the order lists show for approving or declining orders (the reason popups and their confirmations). </summary>
    public class ApproveDeclineOrderPopups : BaseUserControl
    {
        /// <summary> Gets the main table control of the user control. </summary>
        /// <remarks> Not used in this control. </remarks>
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get { return null; }
        }
    }
}
