/*
 * Carries the target folder and user name for an attachment upload. AsyncUploaderHandler casts its
 * upload configuration to this type, and only when that cast succeeds does it store the file in
 * the database under Folder for UserName.
 */
using Telerik.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.Attachments
{
    /// <summary>
    /// Upload configuration carrying the target folder and user of an attachment upload.
    /// </summary>
    public class AttachmentAsyncUploadConfiguration : AsyncUploadConfiguration
    {
        /// <summary>
        /// Plain backing fields with no validation: Folder and UserName are passed unchanged to the
        /// storage call.
        /// </summary>
        private string _folder;
        private string _userName;
        private string _specificInfo;

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }

        public string Folder
        {
            get
            {
                return _folder;
            }
            set
            {
                _folder = value;
            }
        }

        public string SpecificInfo
        {
            get
            {
                return _specificInfo;
            }
            set
            {
                _specificInfo = value;
            }
        }
    }
}
