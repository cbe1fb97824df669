using System;
using System.Web.UI;
using Telerik.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.Attachments
{
    /*
    This class is used to created a list of Uploading Files
    */
    public class UploadingFileList : UserControl
    {
        #region fields

        /// <summary>
        /// Progress area shown while files from the uploader are being sent; bound by field name to
        /// the markup.
        /// </summary>
        protected RadProgressArea RadProgressAreaMFU1;

        #endregion

        #region events

        /// <summary>
        /// page load events
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
