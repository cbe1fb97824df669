/*
 * HTTP handler that sends the photo of the profile returned by GetUserProfile(Guid.Empty), using
 * DefaultPhotoUrl when PhotoUrl is empty. URLs pointing at the attachment handler are redirected.
 * Any other path is mapped to a file in the application and written with no-cache headers, and
 * errors are logged instead of thrown.
 */
using System;
using System.Web;
using Valnonex.BizLogic.Common.UserProfile;
using talnerex.SPS.Instrumentation;

namespace talnerex.SPS.WebUI.Components.Forms.Global
{
    public class UserPhoto : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            var profileManager = UserProfileManager.Instance;
            var profile = profileManager.GetUserProfile(Guid.Empty);
            var filePath = profile.PhotoUrl;
            if (String.IsNullOrEmpty(filePath))
            {
                filePath = profile.DefaultPhotoUrl;
            }

            // Attachment-handler URLs are served by redirecting to them, and no file mapping
            // happens.
            if (filePath.StartsWith("/SPS/Forms/AttachmentHandler.ashx?"))
            {
                context.Response.Redirect(filePath);
                return;
            }

            // Strips "/SPS/Images" from the path. A path starting with "~" is mapped as-is;
            // anything else is put under ~/Images/, so "photo.png" maps to "~/Images/photo.png".
            filePath = filePath.Replace("/SPS/Images", "");
            filePath = context.Server.MapPath(filePath.StartsWith("~") ? filePath : "~/Images/" + filePath);

            try
            {
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                // The content type is chosen from the file extension by MimeMapping.
                context.Response.ContentType = MimeMapping.GetMimeMapping(filePath);
                context.Response.WriteFile(filePath);
            }
            catch (Exception ex)
            {
                // A missing file or write error is only logged, and the response is still flushed
                // and ended afterwards.
                Logger.Error(string.Format("Can not process user photo. File: {0}. Exception: {1}", filePath, ex));
            }

            context.Response.Flush();
            context.Response.End();
        }

        /// <summary>
        /// The handler keeps no instance fields, so one instance can serve many requests.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }
    }
}
