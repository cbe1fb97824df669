using System;
using System.Text;
using System.Web.UI;
using Valnonex.BizLogic.Common.UserProfile;
using Telerik.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.Attachments
{
    /*
    This class is used to created a Multi File Uploader control for uploading
    multiple files in a single request.
    */
    public class MultiFileUploader : BaseUserControl
    {

        #region fields

        //fileds to hold the input properties data
        private string _postbackTriggerButton;
        private string _openDialogButton;
        private string _gridID;
        private string _folderForUploadedFiles;
        private string _inputFolder;
        private string _outputFolder;
        private string _folderForSpsObject;
        private string _handlerUrl;

        protected RadProgressManager RadProgressManager1;
        protected RadAsyncUpload RadAsyncUploadMFU1;

        #endregion

        #region events

        /// <summary>
        /// FileUploaded event occurs after each file is uploaded.
        /// </summary>
        public event EventHandler<FileUploadedEventArgs> OnFileUploaded;
        #endregion

        #region properties

        /// <summary>
        /// Property to set the postback trigger button
        /// </summary>
        public string PostbackTriggerButton
        {
            get
            {
                return _postbackTriggerButton;
            }
            set
            {
                _postbackTriggerButton = value;
            }
        }

        /// <summary>
        /// Property to set the Folder for Uploaded Files
        /// </summary>
        public string FolderForUploadedFiles
        {
            get
            {
                return _folderForUploadedFiles;
            }
            set
            {
                _folderForUploadedFiles = value;
            }
        }

        /// <summary>
        /// Property to set the Multi File Uploader input folder
        /// </summary>
        public string InputFolder
        {
            get
            {
                return _inputFolder;
            }
            set
            {
                _inputFolder = value;
            }
        }

        /// <summary>
        /// Property to set the Multi File Uploader output folder
        /// </summary>
        public string OutputFolder
        {
            get
            {
                return _outputFolder;
            }
            set
            {
                _outputFolder = value;
            }
        }

        /// <summary>
        /// Property to set the Multi File Uploader open dialog button
        /// </summary>
        public string OpenDialogButton
        {
            get
            {
                return _openDialogButton;
            }
            set
            {
                _openDialogButton = value;
            }
        }

        /// <summary>
        /// Property to set the Multi File Uploader grid id
        /// </summary>
        public string GridId
        {
            get
            {
                return _gridID;
            }
            set
            {
                _gridID = value;
            }
        }

        /// <summary>
        /// Property to set the Folder for spsObject
        /// </summary>
        public string FolderForSpsObject
        {
            get
            {
                return _folderForSpsObject;
            }
            set
            {
                _folderForSpsObject = value;
            }
        }

        /// <summary>
        /// Property to get or set HttpHandlerUrl
        /// </summary>
        public string HttpHandlerUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_handlerUrl))
                {
                    // Falls back to the uploader's own handler URL, then to a fixed handler path,
                    // and caches the result so later reads skip the lookup.
                    _handlerUrl = !string.IsNullOrEmpty(RadAsyncUploadMFU1.HttpHandlerUrl)
                        ? RadAsyncUploadMFU1.HttpHandlerUrl
                        : "~/Controls/Attachments/AsyncUploaderHandler.ashx";

                }
                return _handlerUrl;
            }
            set { _handlerUrl = value; }
        }

        /// <summary>
        /// Property to get or set SpecificInfo
        /// </summary>
        public string SpecificInfo { get; set; }

        /// <summary>
        /// Property to get or set maxFileCount
        /// </summary>
        public int MaxFileCount { get; set; }

        #endregion

        #region eventhandlers

        /// <summary>
        /// page load events
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            //Set the Application Script Property
            Page.ClientScript.RegisterStartupScript(typeof (Page),
                                                    Guid.NewGuid().ToString(),
                                                    string.Format("var FileUploaderID = '{0}';",
                                                                  RadAsyncUploadMFU1.ClientID), true);

            //Set the upload configuration
            var newConfig = RadAsyncUploadMFU1.CreateDefaultUploadConfiguration<AttachmentAsyncUploadConfiguration>();
            // The user name, folder and extra info travel inside the upload configuration so the
            // handler receiving each file can see them.
            newConfig.UserName = GetUser();
            newConfig.Folder = _folderForSpsObject;
            // The shared size limit may exceed what the uploader's int property holds, so it is
            // clamped to int.MaxValue instead of letting Convert.ToInt32 throw an
            // OverflowException.
            newConfig.MaxFileSize = AttachmentList.MaxFileSize > int.MaxValue
                                        ? int.MaxValue
                                        : Convert.ToInt32(AttachmentList.MaxFileSize);

            newConfig.SpecificInfo = SpecificInfo;
            // The control limit is set from the clamped config value so the client check and the
            // handler check use the same number.
            RadAsyncUploadMFU1.MaxFileSize = newConfig.MaxFileSize;

            //Set the localized text
            RadAsyncUploadMFU1.Localization.Select = GetPageString("SelectButton.Text");

            //Set the Uploading Configuration
            RadAsyncUploadMFU1.UploadConfiguration = newConfig;

            //Set the Handler Url
            RadAsyncUploadMFU1.HttpHandlerUrl = HttpHandlerUrl;

            // Button binding runs on every load; postback triggers are added only on first load, since
            // on postbacks the uploader's triggers come back from view state, so adding them again
            // would duplicate the trigger.
            Initialization();
        }


        /// <summary>
        /// Runs after page handlers have had a chance to set MaxFileCount, so the script, session
        /// and control all get the final value.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            //Set the MaxFileCount
            Page.ClientScript.RegisterStartupScript(typeof (Page),
                                                    Guid.NewGuid().ToString(),
                                                    string.Format("var maxFileUploadCount = {0};", MaxFileCount), true);

            // The file index is reset to zero on every render, so counting restarts for each page
            // view.
            Session["MaxFileCount"] = MaxFileCount;
            Session["CurrentFileIndex"] = 0;

            // Caps the number of file inputs on the client at the same count written into the
            // script and the session.
            RadAsyncUploadMFU1.MaxFileInputsCount = MaxFileCount;
        }

        /// <summary>
        /// page initialization
        /// </summary>
        protected void Initialization()
        {
            //Binding the OpenDialogButton with jQuery if user set it as a property
            if (!string.IsNullOrEmpty(_openDialogButton))
            {
                // The script is keyed by this control's type and a fixed name, so only one click
                // binding is registered per page even if the control appears twice.
                Type csType = GetType();
                string csName = "BindStartButton";
                ClientScriptManager csManager = Page.ClientScript;
                //Check if the script is already registered or not.
                if (!csManager.IsStartupScriptRegistered(csType, csName))
                {
                    //Set the jQuery code
                    string jsCode =
                        GetjQueryCodeWrapper(string.Format(" $('#{0}').bind('click', function(){{ OpenSelectFileDialog(); }});",
                                                           _openDialogButton));

                    csManager.RegisterStartupScript(csType, csName, jsCode, true);
                }
            }

            //Register Post back trigger if user set it as a property
            if (!IsPostBack && !string.IsNullOrEmpty(_postbackTriggerButton))
            {
                // Copies the trigger array, grows it by one and assigns it back, then writes the
                // new button into the last slot, keeping any triggers set in markup.
                string[] triggers = RadAsyncUploadMFU1.PostbackTriggers;
                Array.Resize(ref triggers, RadAsyncUploadMFU1.PostbackTriggers.Length + 1);
                RadAsyncUploadMFU1.PostbackTriggers = triggers;
                RadAsyncUploadMFU1.PostbackTriggers[RadAsyncUploadMFU1.PostbackTriggers.Length - 1] =
                    _postbackTriggerButton;
            }
        }
        #endregion

        #region privatemethod

        /// <summary>
        /// method to get jQuery wrapper
        /// </summary>
        private string GetjQueryCodeWrapper(string jsCodetoRun)
        {
            // Wraps the snippet in a document-ready handler so the button exists in the DOM before
            // the click is bound.
            var sb = new StringBuilder();
            sb.AppendLine("$(document).ready(function() {");
            sb.AppendLine(jsCodetoRun);
            sb.AppendLine(" });");
            return sb.ToString();
        }

        /// <summary>
        /// Get the user name
        /// </summary>
        /// <returns></returns>
        public string GetUser()
        {
            // The "{0}" argument is passed as the format for the helper; the returned name is what
            // gets stored in the upload configuration.
            var userl = new UserViewHelper(Page.Trace, "{0}");
            return userl.GetCurrentUserName();
        }

        #endregion

        #region controlevents

        /// <summary>
        /// Fire the event after the file has been uploaded
        /// </summary>
        protected void RadAsyncUploadMFU1FileUploaded(object sender, FileUploadedEventArgs e)
        {
            // Passes each uploaded file on to subscribers; does nothing when none are attached.
            if (OnFileUploaded != null) OnFileUploaded(sender, e);
        }
        #endregion
    }
}
