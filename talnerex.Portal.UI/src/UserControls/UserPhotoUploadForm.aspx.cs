/*
 * Handles a user-photo upload postback. The file name is checked against the shared image pattern,
 * and the file is saved under the user image folder below /SPS/Images/. The browser then gets
 * Callback(true, path) with the folder-relative path, or Callback(false). OnInit gives the page
 * validator the same pattern and message.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Valnonex.BizLogic.Common.UserProfile;
using Microsoft.JScript;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.WebUI.Components.Controls.Util;

namespace talnerex.Portal.UI.UserControls {
    public class UserPhotoUploadForm : BasePage {
        private const string ImagesRoot = "/SPS/Images/";

        protected const string UploadCommand = "UploadFile";

        protected FileUpload File;
        protected TextBox Comment;
        protected Valnonex.Web.UI.Controls.RegularExpressionValidator UploadValidator;

        protected override void OnInit(EventArgs e) {
            // The validator is configured after base initialisation, using the same pattern that
            // UploadFile checks.
            base.OnInit(e);
            ((BaseValidator)UploadValidator).ErrorMessage = FileUploadHelper.ImageFileRestrictionMessage;
            UploadValidator.ValidationExpression = FileUploadHelper.ImageFileRegEx;
        }

        protected override void OnLoad(EventArgs e) {
            if(IsPostBack && String.Compare(Request.Form[postEventArgumentID], UploadCommand, StringComparison.InvariantCulture) == 0) {
                UploadFile();
            }

            base.OnLoad(e);
        }

        private void UploadFile() {
            var regex = new Regex(FileUploadHelper.ImageFileRegEx, RegexOptions.IgnoreCase);
            var result = "Callback(false);";

            // The name is matched again on the server, ignoring case. A non-matching name yields
            // Callback(false) even when the client validator did not block the request.
            if(regex.IsMatch(File.PostedFile.FileName)) {
                if(!string.IsNullOrEmpty(File.PostedFile.FileName) && File.PostedFile != null && File.FileContent.Length > 0) {
                    try {
                        var userImageFolder = UserProfileManager.Instance.UserImageFolder;
                        // imagePath, which is returned to the client, is the user image folder
                        // plus the bare file name. The physical path also includes the images
                        // root, resolved through Server.MapPath.
                        string imagePath = string.Format("{0}{1}", userImageFolder, Path.GetFileName(File.PostedFile.FileName));
                        var filepath = Server.MapPath(string.Concat(ImagesRoot, userImageFolder));
                        // The folder is created on first use so that SaveAs has a directory to
                        // write into.
                        if(!Directory.Exists(filepath)) {
                            Directory.CreateDirectory(filepath);
                        }

                        var path = string.Format(@"{0}\{1}", filepath, Path.GetFileName(File.PostedFile.FileName));
                        File.PostedFile.SaveAs(path);

                        // The path is escaped on the server and unescaped in the browser, so
                        // special characters cannot break the script string.
                        result = string.Format("Callback(true, unescape('{0}'));", GlobalObject.escape(imagePath));
                    } catch(Exception ex) {
                        LogHelper.WriteFormat(LogType.ERROR, "Erorr on uploading user photo in Portal: " + ex.Message);
                    }
                }
            }

            Page.ClientScript.RegisterStartupScript(typeof(UploadForm), "callback", result, true);
        }
    }
}
