/*
 * Treats a request as an AJAX call when its path contains ".ashx" (case-sensitive) and "ajax" in
 * any letter case.
 */
using System.Web;

namespace talnerex.SPS.Utility
{
    public static class WebRequestHelper
    {
        public static bool IsAjaxCall(HttpContext context)
        {
            return context.Request.Path.Contains(".ashx") && context.Request.Path.ToLower().Contains("ajax");
        }
    }
}
