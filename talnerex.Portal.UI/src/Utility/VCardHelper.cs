/*
 * Turns a vCard into downloadable bytes and a file name. GetVCard first attaches a photo when the
 * card has none. It reads the photo from database file storage when the path points at the
 * attachment handler, or from disk through GetImagePath otherwise. It then serializes the card and
 * converts the text to the windows-1257 code page. GetFileName derives a .vcf name from the card's
 * names with invalid file name characters replaced.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using talnerex.SPS.DatabaseFileStorage;
using Valnonex.Web.AttachmentHandler;

namespace talnerex.Portal.UI.Utility
{
    public static class VCardHelper
    {
        /// <summary>
        /// Holds the characters the platform forbids in file names; SanitizeFileName replaces each
        /// of them with an underscore.
        /// </summary>
        public static readonly HashSet<char> IllegalChars = new HashSet<char>(Path.GetInvalidFileNameChars());

        public static byte[] GetVCard(vCard card, string photoPath = null)
        {
            // An image already on the card is kept; an empty or whitespace path means no photo.
            if (card.Image == null && !string.IsNullOrWhiteSpace(photoPath))
            {
                if (photoPath.Contains("AttachmentHandler.ashx"))
                {
                    StorageService storage = new StorageService();

                    // An attachment-handler URL is resolved to a stored file record, whose data is
                    // copied whole into the card; no record means no photo.
                    DatabaseFile dbFile = AttachmentHelper.GetFile(photoPath);
                    if (dbFile != null)
                    {
                        using (Stream stream = storage.ReadFileData(dbFile.FileGuid))
                        {
                            using (var memoryStream = new MemoryStream())
                            {
                                stream.CopyTo(memoryStream);
                                card.Image = memoryStream.ToArray();
                            }
                        }
                    }
                }
                else
                {
                    string imagePath = GetImagePath(photoPath);

                    // A missing file leaves the card without a photo.
                    if (File.Exists(imagePath))
                    {
                        card.Image = File.ReadAllBytes(imagePath);
                    }
                }
            }

            string content = card.ToString();

            // The text is encoded with the platform default encoding and then converted to the
            // windows-1257 code page, which is the byte form the caller writes out.
            Encoding utf8 = Encoding.Default;
            Encoding latin = Encoding.GetEncoding("windows-1257");

            var bytes = utf8.GetBytes(content);
            return Encoding.Convert(utf8, latin, bytes);
        }

        /// <summary>
        /// Gets the web absolute image path.
        /// We must not add the application path..
        /// </summary>
        /// <param name="path">The path.</param>
        public static string GetImagePath(string path)
        {
            string res = string.Empty;
            if (!string.IsNullOrEmpty(path))
            {
                // A path not already under /SPS/ (ignoring case) is taken as relative to
                // /SPS/Images/; e.g. photo.jpg maps to the physical file for
                // /SPS/Images/photo.jpg. An empty path yields an empty string.
                if (!path.StartsWith("/SPS/", System.StringComparison.CurrentCultureIgnoreCase))
                    path = string.Format("{0}{1}", "/SPS/Images/", path);
                res = HttpContext.Current.Request.MapPath(path);
            }
            return res;
        }

        /// <summary>
        /// Uses the first non-empty of FullName, LastName and FirstName, else Contact; e.g. "Sales
        /// Team, North" gives SalesTeamNorth.vcf.
        /// </summary>
        public static string GetFileName(vCard card)
        {
            var basename = "";
            if (!string.IsNullOrEmpty(card.FullName))
                basename = card.FullName;
            else if (!string.IsNullOrEmpty(card.LastName))
                basename = card.LastName;
            else if (!string.IsNullOrEmpty(card.FirstName))
                basename = card.FirstName;
            else
                basename = "Contact";

            basename = NormalizeFileName(SanitizeFileName(basename));

            return basename + ".vcf";
        }

        private static string NormalizeFileName(string fileName)
        {
            // Strips commas and spaces; the resulting name goes unquoted into the handler's
            // content-disposition header.
            return fileName.Replace(",", "").Replace(" ", "");
        }

        private static string SanitizeFileName(string fileName)
        {
            var sb = new StringBuilder();

            foreach (var ch in fileName)
                sb.Append(IllegalChars.Contains(ch) ? '_' : ch);

            return sb.ToString();
        }
    }
}
