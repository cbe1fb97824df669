namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    public partial class PersonalDataContactInfo
    {
        protected global::System.Web.UI.HtmlControls.HtmlTable mainTable;

        public global::System.Web.UI.HtmlControls.HtmlTableCell ContactInfoTextCell;

        public global::System.Web.UI.HtmlControls.HtmlTableCell ContactInfoDisabledTextCell;

        public global::System.Web.UI.WebControls.Image Image2;

        public global::System.Web.UI.WebControls.TextBox BusinessPhoneTextBox;

        public global::System.Web.UI.WebControls.TextBox MobilePhoneTextBox;

        public global::System.Web.UI.WebControls.TextBox FaxTextBox;

        public global::System.Web.UI.WebControls.TextBox PrivatPhoneTextBox;

        public global::System.Web.UI.WebControls.TextBox PagerTextBox;

        public global::System.Web.UI.WebControls.TextBox IpPhoneTextBox;

        public global::System.Web.UI.WebControls.TextBox StreetTextBox;

        public global::System.Web.UI.WebControls.TextBox ZipCodeTextBox;

        public global::System.Web.UI.WebControls.TextBox CityTextBox;

        public global::System.Web.UI.WebControls.TextBox PoBoxTextBox;

        public global::System.Web.UI.WebControls.TextBox ZipCodePoBoxTextBox;

        public global::System.Web.UI.WebControls.TextBox CountryTextBox;

        public global::System.Web.UI.WebControls.TextBox FederalStateTextBox;
    }
}
