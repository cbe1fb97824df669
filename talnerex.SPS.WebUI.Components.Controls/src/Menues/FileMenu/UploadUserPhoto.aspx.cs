/*
 * Saves an uploaded image into the current user's image folder under /SPS/Images/ and hands its
 * relative URL to the opening window via window.returnValue before closing. OnInit localizes the
 * buttons and takes the validator's pattern and message from FileUploadHelper.
 */
using System;
using System.IO;
using System.Web.UI.WebControls;

using Valnonex.BizLogic.Common.UserProfile;

using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Util;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.SPS.WebUI.Components.Controls.Menues.FileMenu
{
    public class UploadUserPhoto : BaseWebForm
    {
        private const string ImagesRoot = "/SPS/Images/";

        protected Valnonex.Web.UI.Controls.RegularExpressionValidator UploadValidator;
        protected FileUpload PathChooser;
        protected Button btnUpload;
        protected Button btnCancel;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            btnUpload.Text = GetPageString("UploadButton.Text");
            btnCancel.Text = GetPageString("CancelButton.Text");

            ((BaseValidator)UploadValidator).ErrorMessage = FileUploadHelper.ImageFileRestrictionMessage;
            UploadValidator.ValidationExpression = FileUploadHelper.ImageFileRegEx;
        }

        protected void btnUpload_Click(Object sender, EventArgs e)
        {
            // Without a file or with failed validation, no script is sent and the window stays
            // open.
            if (!PathChooser.HasFile || !IsValid) return;

            string imageUrl;
            try
            {
                // Path.GetFileName drops any client-side directory part from the posted name.
                imageUrl = string.Format("{0}{1}", UserProfileManager.Instance.UserImageFolder, Path.GetFileName(PathChooser.PostedFile.FileName));
                // The folder must exist before SaveAs; CreateDirectory does nothing if it already
                // exists.
                Directory.CreateDirectory(Server.MapPath(ImagesRoot + UserProfileManager.Instance.UserImageFolder));
                PathChooser.PostedFile.SaveAs(Server.MapPath(ImagesRoot + imageUrl));
            }
            catch
            {
                // On any failure the caller receives an empty string instead of a URL.
                imageUrl = string.Empty;
            }

            ClientScript.RegisterStartupScript(GetType(), "UploadDone", "window.returnValue = '" + imageUrl.JavaScriptStringEncode(false) + "'; window.close();", true);
        }
    }
}
