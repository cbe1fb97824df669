/*
 * Personal data user control that exposes mainTable as its main table. GetPersonalDataString lets
 * the markup fetch texts from the PersonalData resources by key.
 */
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    public partial class PersonalDataCommon : BaseUserControl
    {
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get { return this.mainTable; }
        }

        protected string GetPersonalDataString(string key)
        {
            return PersonalData.GetStringResource(key);
        }
    }
}
