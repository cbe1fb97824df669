namespace talnerex.Portal.UI.Pages.Homepage
{
    public partial class Decide
    {
        protected global::System.Web.UI.HtmlControls.HtmlTableCell searchPanelCell;
        protected global::talnerex.Portal.UI.UserControls.LightSearchPanel lightSearchPanel;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell quickStartCell;
        protected global::talnerex.Portal.UI.Controls.QuickStart myActivities;
        protected global::talnerex.Portal.UI.Controls.Panel decidePanel;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl serviceApprovalsDiv;
        protected global::talnerex.Portal.UI.Pages.Homepage.UserControls.DecideOrdersList ordersList;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl changeApprovalsDiv;
        protected global::talnerex.Portal.UI.Pages.Homepage.UserControls.ChangeApprovalsList changeApprovalsListControl;
    }
}
