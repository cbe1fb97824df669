/*
 * Registers JavaScript file includes on an ASP.NET page, optionally preceded by an inline block
 * that declares JavaScript variables. The overloads all lead to the five-argument
 * RegisterScriptFile, which resolves the URL, derives a lowercased "file:" key and sends the
 * markup to startup scripts, to a BaseWebForm's link collection, or to a client script block. The
 * overloads that take no page read the current page from HttpContext and do nothing outside a page
 * request.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.SPS.WebUI.Components.Logic
{
	public class ScriptHelper
    {
        /// <summary>
        /// Resolved on every access from the request's current handler; it is null when there is no
        /// request or the handler is not a Page.
        /// </summary>
        private static Page Page => HttpContext.Current?.CurrentHandler as Page;

        public static void RegisterScriptFile(string fileUrl)
		{
			if (Page != null)
                RegisterScriptFile(Page, fileUrl, false);
        }

        public static bool IsScriptFileRegistered(string fileUrl)
        {
            if (Page != null)
            {
                return Page.ClientScript.IsClientScriptIncludeRegistered(GetFileKey(fileUrl));
            }

            // With no page available, the file is reported as already registered.
            return true;
        }

		public static void RegisterScriptFile(Page curPage, string fileUrl, bool isStartupScript = false, bool isVersioned = false)
		{
			if (isVersioned && !String.IsNullOrEmpty(fileUrl))
				fileUrl += (fileUrl.Contains("?") ? "&" : "?") + "v=" + typeof(ScriptHelper).Assembly.GetName().Version;
			RegisterScriptFile(curPage, fileUrl, isStartupScript, null, null);
		}

        static string GetFileKey(string fileUrl)
        {
            // Because the resolved URL is lowercased, URLs differing only in case share one key;
            // the key comes from the current request's page, not from a page argument.
            if (Page != null) return @"file:" + Page.ResolveUrl(fileUrl).ToLower();
            return null;
        }

		public static void RegisterScriptFile(Page curPage, string fileUrl, bool isStartupScript, string[] resVariables, string[] resValues)
		{
			if (String.IsNullOrEmpty(fileUrl))
				return;
			if(curPage.IsCallback)
                return;
		    fileUrl	= curPage.ResolveUrl(fileUrl);
			string scriptKey = GetFileKey(fileUrl);

			if(isStartupScript)
			{
                if(curPage.ClientScript.IsStartupScriptRegistered(scriptKey))
					return;
			curPage.ClientScript.RegisterStartupScript(typeof(Page), scriptKey, PrepareScriptFileString(resVariables, resValues, fileUrl));
			}
			else
			{
			    // A BaseWebForm that has a header receives the markup through its Links
			    // collection, and this branch makes no duplicate check of its own.
			    if (curPage.Header != null && curPage is BaseWebForm)
			    {
			        ((BaseWebForm) curPage).Links.RegisterLink(
			            scriptKey,
			            PrepareScriptFileString(resVariables, resValues, fileUrl));
			    }
                else
                {
                    if (curPage.ClientScript.IsClientScriptBlockRegistered(scriptKey))
                        return;

                    curPage.ClientScript.RegisterClientScriptBlock(typeof(Page), scriptKey, PrepareScriptFileString(resVariables, resValues, fileUrl));
			    }
			}
		}

		public static string FormatScriptName(string scriptName)
		{
		    return String.IsNullOrEmpty(scriptName) ? scriptName : scriptName.Replace('\\', '/');
		}

		private static string PrepareScriptFileString(string[] resVariables, string[] resValues, string fileUrl)
		{
			StringBuilder cb = new StringBuilder();

			if(resVariables != null && resVariables.Length > 0)
			{
				cb.Append("<script>");
				for(int i=0; i<resVariables.Length; i++)
				{
					// resValues needs an entry at each index of resVariables; for example, names
					// {"a"} yield one block holding "var a=" plus the prepared value.
					cb.AppendFormat("var {0}={1};", resVariables[i], BaseWebForm.PrepareScriptString(resValues[i], true));
				}
				cb.AppendLine("</script>");
			}

			if(!String.IsNullOrEmpty(fileUrl))
			{
				// Backslashes in the URL are turned into forward slashes first.
				cb.AppendFormat(@"<script src=""{0}"" type=""text/javascript""></script>", FormatScriptName(fileUrl));
				cb.AppendLine();
			}

			return cb.ToString();
		}
	}
}
