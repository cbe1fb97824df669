/*
 * Builds the filename pattern and the error message for image uploads from the comma-separated
 * ImageUploadFileTypes security setting. The setting is re-read and re-parsed on every property
 * access.
 */
using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Util
{
    public static class FileUploadHelper
    {
        /// <summary>
        /// Resource lookups are keyed by this type.
        /// </summary>
        private static readonly ResHelper Res = GRM.GetHelper(typeof (FileUploadHelper));

        public static string ImageFileRestrictionMessage
        {
            get
            {
                // The resource string's {0} receives the formatted list, e.g. ".jpg, .png".
                return string.Format(
                    Res.GetTypeString("ImageRestrictionError.Message"),
                    GetFormattedImageAllowedTypes());
            }
        }

        public static string ImageFileRegEx
        {
            get
            {
                List<string> imageTypes = GetImageAllowedTypes();

                // For setting " jpg, png" this yields ^.+\.((jpg)|(png))$. With no types
                // configured, ".*" accepts any name.
                return imageTypes.Count == 0
                           ? ".*"
                           : string.Format(@"^.+\.({0})$",
                                           string.Join("|", imageTypes.Select(type => string.Format("({0})", type))));
            }
        }

        private static List<string> GetImageAllowedTypes()
        {
            var imageTypes =
                GlobalConfigurationProvider.Instance.SecurityConfiguration.ImageUploadFileTypes.Split(new[] {','});

            // Trimming and dropping empties turns "jpg,,png " into [jpg, png].
            return imageTypes.Select(type => type.Trim()).Where(value => !string.IsNullOrEmpty(value)).ToList();
        }

        private static string GetFormattedImageAllowedTypes()
        {
            return string.Join(", ", GetImageAllowedTypes().Select(type => type.Insert(0, ".")));
        }
    }
}
