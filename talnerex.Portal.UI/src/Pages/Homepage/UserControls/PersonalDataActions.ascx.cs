/*
 * A user control with no server-side logic whose MainTableControl returns null.
 */
namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    using System.Web.UI.HtmlControls;

    public class PersonalDataActions : BaseUserControl
    {
        public override HtmlTable MainTableControl
        {
            get
            {
                return null;
            }
        }
    }
}
