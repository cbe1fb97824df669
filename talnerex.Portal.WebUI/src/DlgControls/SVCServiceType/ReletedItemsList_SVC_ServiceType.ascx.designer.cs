namespace talnerex.Portal.WebUI.DlgControls.SVCServiceType
{
    public partial class RelatedItemsList
    {
        public global::talnerex.SPS.WebUI.Components.Controls.Toolbars.BasicToolbar Toolbar;

        public global::talnerex.SPS.WebUI.Components.Controls.BoundControls.FragmentGridStandardQuery Grid;

        protected global::System.Web.UI.HtmlControls.HtmlTable HtmlTableContainer;
    }
}
