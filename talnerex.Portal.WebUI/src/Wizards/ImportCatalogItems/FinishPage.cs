/*
 * Final page of the catalog item import wizard: it offers a template download, picks up a file
 * sent through a separate upload page and sends that file to the catalog service on finish. A GUID
 * kept in view state is the session key for the uploaded-file entry, and a postback targeting
 * FileTextBox copies that entry into the wizard data. OnComplete imports the file, stores the
 * result in session for a modal result page and deletes temporary files; OnCancel also deletes
 * them.
 */
using System;
using System.IO;
using System.ServiceModel;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.ServiceRepository.Contracts.Faults;
using Valnonex.Services.Client;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.Portal.WebUI.Wizards.ImportCatalogItems
{
    public class FinishPage : WizardDataPageControl<ImportCatalogItemsData>
    {
        private const String _templateFileName = @"CatalogItemsTemplate.xlsx";

        protected System.Web.UI.WebControls.LinkButton TemplateLinkButton;
        protected System.Web.UI.WebControls.TextBox FileTextBox;

        public override Boolean RequiresDataContext { get { return false; } }

        /// <summary>
        /// Held in view state, so the key survives this page's postbacks.
        /// </summary>
        protected String UploadedFileNameSessionID
        {
            get { return ConvertHelper.ConvertToNull(this.ViewState[ImportCatalogItemsData.UploadedFileNameKey] as String); }
            set { this.ViewState[ImportCatalogItemsData.UploadedFileNameKey] = ConvertHelper.ConvertToNull(value); }
        }
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            this.TemplateLinkButton.Click += this.OnTemplateLinkButtonClick;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!this.IsPostBack)
            {
                // The key is created only on first display, so later postbacks, including the one
                // after an upload, use the same key.
                this.UploadedFileNameSessionID = Guid.NewGuid().ToString("D");
            }


            // This runs on every load before the upload check; when it returns true, the rest of
            // the load is skipped.
            var transmitted = FileHelper.TransmitFileToClient(_templateFileName, true, "");
            if (transmitted)
            {
                // exit here after file has been transmitted
                return;
            }
            // __EVENTTARGET is the ASP.NET postback event target, so only a postback raised for
            // FileTextBox refreshes the file data, not a Finish or Cancel postback.
            if (this.IsPostBack && this.Page.Request["__EVENTTARGET"] == FileTextBox.ClientID)
            {
                // this happens after file upload, no Finish button is clicked - only update file info
                this.UpdateFileData();
            }
        }

        public override Boolean ValidatePageData()
        {
            // Gives error if no file is uploaded
            if (!this.UserData.CustomData.IsFileUploaded)
            {
                this.RegisterStartupAlert(this.GetPageString("Error.NoFileUploaded"));
                return false;
            }

            return base.ValidatePageData();
        }

        protected override void OnComplete()
        {
            // collect data into vars
            var uploadedFile = this.UserData.CustomData.UploadedFileName;

            // process the file here
            CatalogItemImportResult result;

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (FileStream fs = File.OpenRead(uploadedFile))
                        fs.CopyTo(ms);

                    // The stream is rewound after copying so the service reads the file from its
                    // first byte rather than from the end.
                    ms.Position = 0;
                    result = GenericServiceFactory.ExecuteRest<ICatalogService, CatalogItemImportResult>(svc =>
                            svc.ImportCatalogItems(ms));
                }
            }
            catch (FaultException<FaultWithMessage> fe)
            {
                // A fault that carries a message becomes an exception whose text is the page
                // string "Fault." plus the fault code, with the fault kept as the inner exception;
                // other exceptions pass through unchanged.
                throw new Exception(GetPageString("Fault." + ExceptionHelper.GetCode(fe),
                    ExceptionHelper.GetArguments(fe)), fe);
            }
            
            // notify of result - only in case of success
            if (result != null)
            {
                // A null result opens no result window.
                this.RegisterResultAlert(result);
            }

            // clear supportive data - temp files etc
            this.ClearTempFiles();

            // this should come at the end since the actual wizard data is in this instance
            base.OnComplete();
        }

        public override bool OnCancel()
        {
            // this is called when Cancel is pressed
            this.ClearTempFiles();

            return base.OnCancel();
        }

        /// <summary>
        /// Replaces "~" with the application path, keeps everything up to and including the last
        /// '/', and appends the page name. For example, "~/Wizards/ImportCatalogItems/Finish.ascx"
        /// with application path "/portal" and id "abc" gives
        /// "/portal/Wizards/ImportCatalogItems/ImportResultPage.aspx?ID=abc".
        /// </summary>
        protected string GetPageUrl(string pageName, string id)
        {
            var basePath = AppRelativeVirtualPath.Replace(@"~", Request.ApplicationPath);
            var pagePath = basePath.Substring(0, basePath.LastIndexOf('/') + 1) + pageName;

            return String.IsNullOrEmpty(id)
                ? pagePath
                : (pagePath + @"?" + string.Format(@"ID={0}", id));
        }

        private void OnTemplateLinkButtonClick(object sender, EventArgs e)
        {
            // The template is fetched from the service into a temp file, then sent to the browser
            // under the template file name.
            FileHelper.TransmitFileToClient(_templateFileName, this.PrepareFile());
        }

        private string PrepareFile()
        {
            // A new temp name with a ".dat" extension; the name, not the full path, is returned.
            string tempFileName = FileHelper.GenerateTempFileName(".dat");
            try
            {
                using (var fs = File.OpenWrite(FileHelper.GetTempFileLocation(tempFileName)))
                using (var resultStream =
                    GenericServiceFactory.ExecuteRest<ICatalogService, Stream>(svc =>
                        svc.PrepareCatalogItemsTemplate()))
                    resultStream.CopyTo(fs);
            }
            catch (FaultException<FaultWithMessage> fe)
            {
                // The same fault translation as in OnComplete applies.
                throw new Exception(GetPageString("Fault." + ExceptionHelper.GetCode(fe),
                    ExceptionHelper.GetArguments(fe)), fe);
            }
            return tempFileName;
        }

        private void UpdateFileData()
        {
            var sessionKey = this.UploadedFileNameSessionID;
            if (sessionKey != null)
            {
                // Only a session entry whose file still exists replaces the wizard data, and
                // Update deletes the wizard's previous temp file first. The entry is cleared
                // either way, so a later postback without a new upload changes nothing.
                var data = SessionManagerHelper.GetValue<ImportCatalogItemsData>(ImportCatalogItemsData.UploadedFileNameKey, sessionKey);
                if (data != null && data.IsFileUploaded)
                {
                    this.UserData.CustomData.Update(data);
                }
                SessionManagerHelper.Clear<ImportCatalogItemsData>(ImportCatalogItemsData.UploadedFileNameKey);
            }
        }

        /// <summary>
        /// Deletes both the file still held in session (uploaded but never picked up) and the one
        /// held in the wizard data; DeleteTempFile ignores IOException and resets both names to
        /// null.
        /// </summary>
        private void ClearTempFiles()
        {
            // clear in-session value
            var sessionKey = this.UploadedFileNameSessionID;
            if (sessionKey != null)
            {
                var data = SessionManagerHelper.GetValue<ImportCatalogItemsData>(ImportCatalogItemsData.UploadedFileNameKey, sessionKey);
                if (data != null)
                {
                    data.DeleteTempFile();
                    SessionManagerHelper.Clear<ImportCatalogItemsData>(ImportCatalogItemsData.UploadedFileNameKey);
                }
            }
            this.UserData.CustomData.DeleteTempFile();
        }

        private void RegisterResultAlert(CatalogItemImportResult result)
        {
            // The result is stored under a new GUID that becomes the ID query parameter, which
            // ImportResultPage reads once and clears.
            var sessionKey = Guid.NewGuid().ToString("D");
            var redirectUrl = this.GetPageUrl("ImportResultPage.aspx", sessionKey);

            SessionManagerHelper.SetValue(ImportCatalogItemsData.ImportResultKey, sessionKey, result);

            string script = String.Format("OpenModalWindow('{0}', null, 440, 245, 'no');", redirectUrl);

            // Registered as a startup script, so the modal window opens when the response loads in
            // the browser.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "ResultAlertScript", script, true);
        }
    }
}
