/*
 * Static helpers that read system settings through GlobalConfigurationProvider and replace the
 * reports logo image. ChangeReportLogo finds the chosen image and resizes it to 171 by 47 pixels
 * if needed. It writes the result as PNG to a temp file through SaveBitmap, and ReplaceReportsLogo
 * then copies that file over ReportsLogo.png in the images folder. GetDbName and GetDbServerName
 * parse a connection string that is read once from settings. The logo methods need a current HTTP
 * request, because they map paths through HttpContext.Current.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using talnerex.SPS.Config;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public static class GlobalConfigurationHelper
    {
        public static string GetServiceAccount()
        {
            return GetSettingsString("talnerex.SPS.Console-serviceAccount");
        }
        /// <summary>
        /// A missing setting comes back as an empty string, the default passed to GetString.
        /// </summary>
        private static string GetSettingsString(string key)
        {
            return GlobalConfigurationProvider.Instance.SystemSettings.GetString(key, string.Empty);
        }

        /// <summary>
        /// Returns false only when the image is in neither the web images folder nor WM\images
        /// under the application base path. Otherwise it returns true after the copy.
        /// </summary>
        public static bool ChangeReportLogo(string reportsSelectedLogoUrl)
        {
            // The temp file is deleted first because SaveBitmap opens it with OpenOrCreate, which
            // does not truncate, so a longer older file would leave trailing bytes.
            var temporaryReportsLogoFile = Path.Combine(Path.GetTempPath(), "DefaultReportsLogo.png");
            if (File.Exists(temporaryReportsLogoFile))
            {
                File.Delete(temporaryReportsLogoFile);
            }

            if (string.IsNullOrEmpty(reportsSelectedLogoUrl))
            {
                reportsSelectedLogoUrl = "Logos/DefaultReportsLogo.png";
            }

            var reportsLogoPath = HttpContext.Current.Server.MapPath("~/images/" + reportsSelectedLogoUrl);
            if (!File.Exists(reportsLogoPath))
            {
                reportsLogoPath = Path.Combine(Provider.Instance.ApplicationBasePath, @"WM\images", reportsSelectedLogoUrl);
                if (!File.Exists(reportsLogoPath))
                {
                    return false;
                }
            }

            using (var logoImg = new Bitmap(reportsLogoPath))
            {
                // Any other size is stretched to exactly 171 by 47 without keeping the aspect
                // ratio, so a 342 by 94 logo is halved and a 100 by 100 logo is distorted.
                if (logoImg.Width == 171 && logoImg.Height == 47)
                {
                    SaveBitmap(logoImg, temporaryReportsLogoFile);
                }
                else
                {
                    using (var bitmap = new Bitmap(171, 47))
                    {
                        using (var g = Graphics.FromImage(bitmap))
                        {
                            g.DrawImage(logoImg, 0, 0, 171, 47);
                        }

                        SaveBitmap(bitmap, temporaryReportsLogoFile);
                    }
                }
            }

            ReplaceReportsLogo(temporaryReportsLogoFile);
            return true;
        }

        /// <summary>
        /// Read once when the type is initialized, so GetDbName and GetDbServerName never see a
        /// setting changed later.
        /// </summary>
        private static readonly string ConnectionString = GetSettingsString("talnerex.SPS.DataLayer-databaseConnectString");

        /// <summary>
        /// Returns the Initial Catalog part, so "Data Source=srv;Initial Catalog=db" gives "db". A
        /// blank or unparseable string gives an empty string instead of throwing.
        /// </summary>
        public static string GetDbName()
        {
            if (string.IsNullOrWhiteSpace(ConnectionString))
            {
                return "";
            }

            try
            {
                return new SqlConnectionStringBuilder(ConnectionString).InitialCatalog;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Works like GetDbName but returns the Data Source part, which is "srv" for the same
        /// example.
        /// </summary>
        public static string GetDbServerName()
        {
            if (string.IsNullOrWhiteSpace(ConnectionString))
            {
                return "";
            }

            try
            {
                return new SqlConnectionStringBuilder(ConnectionString).DataSource;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// The whole image is encoded into memory first, so the file is opened only after encoding
        /// has succeeded.
        /// </summary>
        private static void SaveBitmap(Image img, string path)
        {
            using (var memoryStream = new MemoryStream())
            {
                var imageCodec = GetImageCodec("image/png");
                var encoderParameters = new EncoderParameters(1) { Param = { [0] = new EncoderParameter(Encoder.Quality, (byte)100) } };
                img.Save(memoryStream, imageCodec, encoderParameters);

                using (var fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    memoryStream.WriteTo(fileStream);
                }
            }
        }

        /// <summary>
        /// Array.Find returns null when no installed encoder has the given MIME type.
        /// </summary>
        private static ImageCodecInfo GetImageCodec(string mimetype)
        {
            var encoders = ImageCodecInfo.GetImageEncoders();

            return Array.Find(encoders, ici => ici.MimeType == mimetype);
        }

        /// <summary>
        /// Prefers the web application's images folder and falls back to WM\images under the
        /// application base path when that folder does not exist.
        /// </summary>
        private static void ReplaceReportsLogo(string tempPath)
        {
            var directory = HttpContext.Current.Server.MapPath("~/images");
            if (!Directory.Exists(directory))
            {
                directory = Path.Combine(Provider.Instance.ApplicationBasePath, @"WM\images");
            }

            var destinationPath = Path.Combine(directory, "ReportsLogo.png");
            var fileAttributes = FileAttributes.Normal;
            // Attributes such as read-only are saved, cleared so the delete succeeds, and put back
            // on the new copy. When there is no existing file, the copy gets Normal.
            if (File.Exists(destinationPath))
            {
                fileAttributes = File.GetAttributes(destinationPath);
                File.SetAttributes(destinationPath, FileAttributes.Normal);
                File.Delete(destinationPath);
            }

            File.Copy(tempPath, destinationPath, true);
            File.SetAttributes(destinationPath, fileAttributes);
        }
    }
}
