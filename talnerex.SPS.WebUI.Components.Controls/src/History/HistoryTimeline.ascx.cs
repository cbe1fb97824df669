/*
 * Page base class that supplies a grid page size from the current user's profile and looks up
 * localized strings through a resource helper created for this type.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using talnerex.SPS.WebUI.Components.Controls.History;
using talnerex.SPS.WebUI.Resources;
using ResHelper = talnerex.SPS.WebUI.Resources.ResHelper;

namespace talnerex.SPS.WebUI.Components.Controls.History
{
    public class HistoryTimeline : Page
    {
        private readonly ResHelper _resource = GRM.GetHelper(typeof (HistoryTimeline));

        protected int GridPageSize
        {
            get
            {
                Valnonex.BizLogic.Common.UserProfile.UserProfile profile =
                    Valnonex.BizLogic.Common.UserProfile.UserProfileManager.Instance.GetUserProfile();

                // The profile is read on every access; with no profile the page size falls back to
                // 50.
                return profile != null ? profile.GridPageSize : 50;
            }
        }

        protected string GetPageString(string resourceKey)
        {
            return _resource.GetTypeString(resourceKey);
        }

        protected string GetAssemblyString(string resourceKey)
        {
            return _resource.GetAsmString(resourceKey);
        }
    }
}
