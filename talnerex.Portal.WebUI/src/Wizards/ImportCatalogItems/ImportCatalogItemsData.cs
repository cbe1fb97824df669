using System;
using System.IO;

namespace talnerex.Portal.WebUI.Wizards.ImportCatalogItems
{
    /// <summary>
    /// Instances are stored in session state and in the wizard data, so the type is serializable.
    /// </summary>
    [Serializable]
    public class ImportCatalogItemsData
    {
        internal const string UploadedFileNameKey = "ImportCatalogItemsUploadedFileName";
        internal const string ImportResultKey = "ImportCatalogItemsResult";
        
        /// <summary>
        /// Get or sets name of the file that was uploaded in data page.
        /// </summary>
        public String SourceFileName { get; set; }

        /// <summary>
        /// Get or sets name of the file on server that was saved after transmission.
        /// </summary>
        public String UploadedFileName { get; set; }
        
        /// <summary>
        /// Gets if the uploaded file exists on the server.
        /// </summary>
        public Boolean IsFileUploaded
        {
            get
            {
                // The file must still exist on disk, so a temp file removed outside this code
                // counts as not uploaded.
                return !String.IsNullOrEmpty(this.UploadedFileName) && File.Exists(this.UploadedFileName);
            }
        }

        public void Update(ImportCatalogItemsData other)
        {
            // The current file is always deleted first, so passing an object without an uploaded
            // file just clears this instance.
            this.DeleteTempFile();
            if (other.IsFileUploaded)
            {
                this.SourceFileName = other.SourceFileName;
                this.UploadedFileName = other.UploadedFileName;
            }
        }

        public void DeleteTempFile()
        {
            // clean the file
            if (this.IsFileUploaded)
            {
                try
                {
                    File.Delete(this.UploadedFileName);
                }
                catch (IOException)
                {
                } // igonre

            }
            // clear props
            this.SourceFileName = null;
            this.UploadedFileName = null;

        }
    }
}
