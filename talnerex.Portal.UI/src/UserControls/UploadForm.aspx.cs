/*
 * Handles the upload postback for attachments. The posted file is saved to a temporary file,
 * stored with its comment, folder and user name, and then the temporary file is deleted. The
 * browser gets a startup script that calls Callback(true) or Callback(false).
 */
using System;
using System.IO;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.UserControls {
    public class UploadForm : BasePage {
        public const string Upload_Command = "UploadFile";

        protected FileUpload File;
        protected TextBox Comment;

        protected override void OnLoad(EventArgs e) {
            // Only a postback whose event argument is exactly "UploadFile" triggers an upload;
            // other postbacks load normally.
            if(IsPostBack && string.Compare(Request.Form[postEventArgumentID], Upload_Command, StringComparison.InvariantCulture) == 0) {
                UploadFile();
            }

            base.OnLoad(e);
        }

        private void UploadFile() {
            var result = "Callback(false);";
            if(!string.IsNullOrEmpty(File.PostedFile.FileName) && File.PostedFile != null && File.FileContent.Length > 0) {
                try {
                    var path = Path.GetTempFileName();
                    File.PostedFile.SaveAs(path);

                    var storage = new StorageService();
                    var folder = Request["Folder"];
                    // Path.GetFileName keeps only the name part of the client's file name. The
                    // target folder comes from the request.
                    storage.StoreFile(Path.GetFileName(File.PostedFile.FileName), Comment.Text, folder, SessionHelper.CurrentUserName, path);

                    // Clear file from the tempDir
                    FileHelper.SafeDeleteFile(path);

                    result = string.Format("Callback(true);");
                } catch(Exception ex) {
                    LogHelper.WriteFormat(LogType.ERROR, "Erorr on file uploading in Portal: " + ex.Message);
                }
            }

            // The script is registered on every upload attempt, including one with an empty file.
            Page.ClientScript.RegisterStartupScript(typeof(UploadForm), "callback", result, true);
        }

        protected override void RegisterScripts() {
            base.RegisterScripts();
            // Exposes the comment box's client ID to client script as commentControlId.
            var variables = string.Format("var commentControlId = '{0}';", Comment.ClientID);

            Page.ClientScript.RegisterStartupScript(typeof(UploadForm), "UploadFormVariables", variables, true);
        }
    }
}
