namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    public partial class PersonalDataCommon
    {
        protected global::System.Web.UI.HtmlControls.HtmlTable mainTable;

        public global::System.Web.UI.HtmlControls.HtmlTableCell PersonalDataTextCell;

        public global::System.Web.UI.HtmlControls.HtmlTableCell PersonalDataDisabledTextCell;

        public global::System.Web.UI.WebControls.Image Image1;

        public global::talnerex.Portal.UI.UserControls.UserPhotoSelector UserPhotoImageSelector;

        public global::System.Web.UI.WebControls.TextBox FirstNameTextBox;

        public global::System.Web.UI.WebControls.TextBox MinitialTextBox;

        public global::System.Web.UI.WebControls.TextBox LastNameTextBox;

        public global::talnerex.Portal.UI.Controls.PortalDropDown SalutationDropDown;

        public global::System.Web.UI.WebControls.TextBox LetterSalutationTextBox;

        public global::System.Web.UI.WebControls.TextBox PositionTextBox;

        public global::System.Web.UI.WebControls.TextBox EmailTextBox;

        public global::talnerex.Portal.UI.Controls.PortalDropDown CurrenciesDropDown;

        public global::talnerex.Portal.UI.Controls.PortalDropDown LanguageDropDown;
    }
}
