namespace talnerex.Portal.UI.Pages.Workplace
{
    /// <summary> Holds the popups the order lists show for withdrawing an order (the reason popup); the request goes through AjaxOrder.WithdrawOrder. </summary>
    public class WithdrawOrderPopups : BaseUserControl
    {
        /// <summary> Gets the main table control of the user control. </summary>
        /// <remarks> Not used in this control. </remarks>
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get { return null; }
        }
    }
}
