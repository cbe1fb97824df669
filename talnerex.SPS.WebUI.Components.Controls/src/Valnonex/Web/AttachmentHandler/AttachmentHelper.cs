using System;
using System.Web;
using talnerex.SPS.DatabaseFileStorage;

namespace Valnonex.Web.AttachmentHandler
{
    /// <summary>
    /// Reads the stored file an attachment handler url (see <see cref="AttachmentHandler.GetFileUrl"/>) points at.
    /// </summary>
    public static class AttachmentHelper
    {
        /// <summary>
        /// The file named by the url's FileID; null when the url has no valid FileID or the file is not stored.
        /// </summary>
        public static DatabaseFile GetFile(string url)
        {
            int queryStart = url == null ? -1 : url.IndexOf('?');
            Guid fileId;
            if (queryStart < 0 || !Guid.TryParse(HttpUtility.ParseQueryString(url.Substring(queryStart + 1))["FileID"], out fileId))
                return null;
            return new talnerex.SPS.DatabaseFileStorage.StorageService().FindFileInfo(fileId);
        }
    }
}
