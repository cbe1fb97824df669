namespace talnerex.Portal.UI.Pages.Homepage
{
    public partial class Reports
    {
        protected global::System.Web.UI.WebControls.PlaceHolder MainPlaceHolder;
    }
}
