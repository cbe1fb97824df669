using System;
using System.IO;
using System.Web;
using System.Web.UI;

namespace talnerex.SPS.Utility
{
    /// <summary>
    /// Temporary files of uploads/exports and their download to the browser. A prepared file is
    /// handed to the client by reloading the page with its temp name in the query
    /// ("DownloadFileName"); that request then transmits the file.
    /// </summary>
    public static class FileHelper
    {
        public const string DownloadFileNameKey = "DownloadFileName";

        public static string GenerateTempFileName(string extension)
        {
            return Guid.NewGuid().ToString("N") + (extension ?? string.Empty);
        }

        /// <summary>
        /// Full path of a temp file; the name must be a bare file name (it may come from the query).
        /// </summary>
        public static string GetTempFileLocation(string tempFileName)
        {
            if (string.IsNullOrEmpty(tempFileName) || Path.GetFileName(tempFileName) != tempFileName || tempFileName == "." || tempFileName == "..")
                throw new ArgumentException("Invalid temporary file name.", nameof(tempFileName));
            return Path.Combine(Path.GetTempPath(), tempFileName);
        }

        /// <summary>
        /// Deletes the file if it exists; a failure is ignored.
        /// </summary>
        public static void SafeDeleteFile(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    File.Delete(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        public static void SetReadOnly(string path, bool readOnly)
        {
            var attributes = File.GetAttributes(path);
            File.SetAttributes(path, readOnly ? attributes | FileAttributes.ReadOnly : attributes & ~FileAttributes.ReadOnly);
        }

        public static bool HasDownloadFileName()
        {
            return !string.IsNullOrEmpty(HttpContext.Current?.Request.QueryString[DownloadFileNameKey]);
        }

        /// <summary>
        /// Makes the browser reload the current page with the temp file name, which then downloads it. Further
        /// query values of the page may follow the name ("name&amp;key=value"); they stay values of their own.
        /// </summary>
        public static void FlushWizardFileDownloadScript(string tempFileName)
        {
            var context = HttpContext.Current;
            string url = context.Request.RawUrl;
            int query = tempFileName.IndexOf('&');
            url += (url.IndexOf('?') < 0 ? "?" : "&") + DownloadFileNameKey + "="
                + (query < 0 ? HttpUtility.UrlEncode(tempFileName) : HttpUtility.UrlEncode(tempFileName.Substring(0, query)) + tempFileName.Substring(query));
            string script = "window.location.href = " + HttpUtility.JavaScriptStringEncode(url, true) + ";";
            var page = context.Handler as Page;
            if (page != null)
                page.ClientScript.RegisterStartupScript(typeof(FileHelper), DownloadFileNameKey, script, true);
            else
                context.Response.Write("<script type=\"text/javascript\">" + script + "</script>");
        }

        /// <summary>
        /// Sends the temp file named in the query as <paramref name="fileName"/>; false when the request names none or it is gone.
        /// </summary>
        public static bool TransmitFileToClient(string fileName, bool deleteAfterTransmit, string contentType)
        {
            if (!HasDownloadFileName())
                return false;
            string path = GetTempFileLocation(HttpContext.Current.Request.QueryString[DownloadFileNameKey]);
            if (!File.Exists(path))
                return false;
            Transmit(fileName, path, contentType);
            if (deleteAfterTransmit)
                SafeDeleteFile(path);
            HttpContext.Current.Response.End();
            return true;
        }

        /// <summary>
        /// Sends the given temp file as <paramref name="fileName"/> and deletes it.
        /// </summary>
        public static void TransmitFileToClient(string fileName, string tempFileName)
        {
            string path = GetTempFileLocation(tempFileName);
            Transmit(fileName, path, null);
            SafeDeleteFile(path);
            HttpContext.Current.Response.End();
        }

        private static void Transmit(string fileName, string path, string contentType)
        {
            var response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + HttpUtility.UrlPathEncode(Path.GetFileName(fileName)) + "\"");
            response.WriteFile(path);
            response.Flush();
        }
    }
}
