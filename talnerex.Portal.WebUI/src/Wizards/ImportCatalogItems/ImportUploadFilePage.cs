/*
 * Modal page that accepts an .xlsx upload for the catalog import wizard. On OK it requires a
 * session key in the ID query parameter, a posted file and an xlsx extension. It then copies the
 * file to a newly named temp file and stores the original and server names in session under that
 * key. On success a startup script sets window.returnValue to 1 and closes the window; any failed
 * check shows an alert and the window stays open.
 */
using System;
using System.IO;
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.Portal.WebUI.Wizards.ImportCatalogItems
{
    public class ImportUploadFilePage : BaseWebForm
    {
        protected const String ExcelFileExtension = @"xlsx";
        
        protected System.Web.UI.WebControls.Label FileUploadLabel;
        protected System.Web.UI.WebControls.FileUpload FileUpload;
        protected System.Web.UI.WebControls.Button btnOK;
        protected System.Web.UI.WebControls.Button btnCancel;

        // Properties
        protected String SessionKey
        {
            get { return this.Request.QueryString[@"ID"]; }
        }

        protected String WrongFileTypeMessage
        {
            get { return this.GetPageString("Error.WrongFileType"); }
        }

        protected String NoFileUploadedMessage
        {
            get { return this.GetPageString("Error.NoFileUploaded"); }
        }

        // Events
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Only OK is wired here; btnCancel gets no server handler in this class.
            btnOK.Click += BtnOkOnClick;
        }

        private void BtnOkOnClick(object sender, EventArgs eventArgs)
        {
            if (this.UploadFile(this.SessionKey))
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "ClosePageOnUploaded", "window.returnValue = 1; window.close();", true);
            }
        }
        
        private bool UploadFile(String sessionKey)
        {
            if (String.IsNullOrEmpty(sessionKey))
            {
                this.RegisterStartupAlert(this.GetPageString("Error.WrongPageReference"));

                return false;
            }
            if(!FileUpload.HasFile)
            {
                this.RegisterStartupAlert(this.NoFileUploadedMessage);
                return false;

            }

            // save file to temporary location
            var fileName = FileUpload.PostedFile.FileName;
            // The comparison ignores case and a leading dot, so "Items.XLSX" passes while
            // "items.xls" or a name without an extension fails.
            if (Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant() != ExcelFileExtension)
            {
                RegisterStartupAlert(this.WrongFileTypeMessage);
                return false;
            }

            // copy file into pre-generated location
            var sourceStream = FileUpload.FileContent;
            // A new temp name ending in ".xlsx", mapped to its full location.
            var destFile = FileHelper.GetTempFileLocation(FileHelper.GenerateTempFileName(@"." + ExcelFileExtension));

            using (var fs = File.OpenWrite(destFile))
                sourceStream.CopyTo(fs);

            // set some session variables
            var data = new ImportCatalogItemsData()
            {
                SourceFileName = fileName,
                UploadedFileName = destFile
            };
            // Stored under UploadedFileNameKey with the given key, where the wizard's
            // UpdateFileData looks it up using the key it holds in view state.
            SessionManagerHelper.SetValue(ImportCatalogItemsData.UploadedFileNameKey, sessionKey, data);

            return true;
        }
    }
}
