/*
 * Handles the user photo choice. The selected path comes back from the browser in a hidden field.
 * The control resolves the images folder at init. Before rendering it loads the photo handler URL
 * and an escaped default photo URL into protected properties.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Valnonex.BizLogic.Common.UserProfile;

using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.UserControls
{
    /// <summary>
    /// Summary description for UserPhotoSelecteor
    /// </summary>
    public class UserPhotoSelector : BaseUserControl
    {
        protected System.Web.UI.UserControl uploadPhoto;
        protected HtmlInputHidden SelectedUserPhotoHidden;
        public System.Web.UI.WebControls.ImageButton UserPhoto;
        protected HtmlInputHidden UserPhotoUploadFolder;

        public string ImagesRoot { get; private set; }

        public string PhotoPath
        {
            get
            {
                // The selected path is whatever value the hidden field holds after postback.
                return SelectedUserPhotoHidden.Value;
            }
        }

        protected string DefaultUserPhotoPath { get; set; }

        protected string UserPhotoPath { get; set; }

        /// <summary>
        /// Returns user control main html table
        /// </summary>
        public override HtmlTable MainTableControl
        {
            get { return null; }
        }

        protected override void OnInit(EventArgs e)
        {
            ImagesRoot = ResolveUrl("~/Images/");
    
            base.OnInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The profile fetched for Guid.Empty is used here only for its default photo URL.
            UserProfile userProfile = UserProfileManager.Instance.GetUserProfile(Guid.Empty);

            UserPhotoPath = UserProfileManager.UserPhotoHandlerUrl;
            // Escaped with the JScript escape function, so characters such as quotes and spaces in
            // the URL become %-codes.
            DefaultUserPhotoPath = Microsoft.JScript.GlobalObject.escape(userProfile.DefaultPhotoUrl);
            
            base.OnPreRender(e);
        }
    }
}
