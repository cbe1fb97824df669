namespace talnerex.Portal.UI.Pages.CustomForm.UserControls
{
    public partial class PropertyDialogControl
    {
        protected global::talnerex.Portal.UI.Controls.PortalButton btnCancel;

        protected global::talnerex.Portal.UI.Controls.PortalButton btnDelete;

        protected global::talnerex.Portal.UI.Controls.PortalButton btnSave;

        protected global::System.Web.UI.HtmlControls.HtmlContainerControl DlgContent; // the iframe: Mono's System.Web has no HtmlIframe

        protected global::System.Web.UI.HtmlControls.HtmlTableCell DlgContentContainer;

        protected global::System.Web.UI.HtmlControls.HtmlTable customForm;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell DlgContentDescription;

        protected global::talnerex.Portal.UI.UserControls.PropertyDialogPopup PropertyDialogDetailsPopup;

        protected global::System.Web.UI.HtmlControls.HtmlTable mainTable;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell buttonsCell;

        protected global::talnerex.Portal.UI.Controls.TabStrip PropertyDialogTabs;
    }
}
