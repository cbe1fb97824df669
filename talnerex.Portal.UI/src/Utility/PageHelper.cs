using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.Portal.UI.Utility
{
    /// <summary>
    /// Defines helper methods for working with page.
    /// </summary>
    public static class PageHelper
    {
        /// <summary>
        /// Registers client script, which is a JS file.
        /// </summary>
        /// <param name="page">
        /// Reference to page.
        /// </param>
        /// <param name="url">
        /// The URL of resource file.
        /// </param>
        /// <param name="version">
        /// The version of js file.
        /// </param>
        public static void RegisterClientScriptInclude(Page page, string url, string version)
        {
            ScriptHelper.RegisterScriptFile(url);
        }

        /// <summary>
        /// Registers client script, which is a JS file.
        /// </summary>
        /// <param name="page">
        /// Reference to page.
        /// </param>
        /// <param name="url">
        /// The URL of resource file.
        /// </param>
        public static void RegisterClientScriptInclude(Page page, string url)
        {
            RegisterClientScriptInclude(page, url, null);
        }

        /// <summary>
        /// Registers JavaScript file on client-side, which will be executed after loading previous scripts.
        /// </summary>
        /// <param name="page">
        /// The reference to current page.
        /// </param>
        /// <param name="jsKey">
        /// A unique for registering script key.
        /// </param>
        /// <param name="jsScript">
        /// The body of js script.
        /// </param>
        public static void RegisterStartupJS(Page page, string jsKey, string jsScript)
        {
            if (page == null) throw new ArgumentNullException("page");
            if (string.IsNullOrEmpty(jsKey)) throw new ArgumentNullException("jsKey");
            if (string.IsNullOrEmpty(jsScript)) throw new ArgumentNullException("jsScript");

            var pageType = page.GetType();
            if (!page.ClientScript.IsStartupScriptRegistered(pageType, jsKey))
            {
                page.ClientScript.RegisterStartupScript(pageType, jsKey, jsScript, true);
            }
        }

        /// <summary>
        /// Registers a javascript on client, which will be executed before loading of page content.
        /// </summary>
        /// <param name="page">
        /// The reference to current page.
        /// </param>
        /// <param name="jsKey">
        /// A unique for registering script key.
        /// </param>
        /// <param name="jsScript">
        /// The body of js script.
        /// </param>
        public static void RegisterClientScriptBlock(Page page, string jsKey, string jsScript)
        {
            RegisterClientScriptBlock(page, jsKey, jsScript, true);
        }

        /// <summary>
        /// Registers a javascript on client, which will be executed before loading of page content.
        /// </summary>
        /// <param name="page">
        /// The reference to current page.
        /// </param>
        /// <param name="jsKey">
        /// A unique for registering script key.
        /// </param>
        /// <param name="jsScript">
        /// The body of js script.
        /// </param>
        /// <param name="addScriptTags">
        /// A value indicating whether the script tag should be added.
        /// </param>
        public static void RegisterClientScriptBlock(Page page, string jsKey, string jsScript, bool addScriptTags)
        {
            if (page == null) throw new ArgumentNullException("page");
            if (string.IsNullOrEmpty(jsKey)) throw new ArgumentNullException("jsKey");
            if (string.IsNullOrEmpty(jsScript)) throw new ArgumentNullException("jsScript");

            var pageType = page.GetType();

            if (!page.ClientScript.IsClientScriptBlockRegistered(jsKey))
            {
                page.ClientScript.RegisterClientScriptBlock(pageType, jsKey, jsScript, addScriptTags);
            }
        }

        /// <summary>
        /// Gets js files version.
        /// </summary>
        /// <param name="page">
        /// This parameter doesn't have a purpose.
        /// </param>
        /// <returns>
        /// Retuns version number as string.
        /// </returns>
        public static string GetScriptsVersion(Page page)
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Prepares a string for client-scripting.
        /// </summary>
        /// <param name="text">
        /// The raw string which will be converted.
        /// </param>
        /// <returns>
        /// Returns a string which contains the converted version of the passed string.
        /// </returns>
        public static string PrepareScriptString(string text)
        {
            return PrepareScriptString(text, true);
        }

        /// <summary>
        /// Prepares a string for client-scripting.
        /// </summary>
        /// <param name="text">
        /// The raw string which will be converted.
        /// </param>
        /// <param name="encloseWithinQuotes">
        /// Enclose the converted string within double quotes.
        /// </param>
        /// <returns>
        /// Returns a string which contains the converted version of the passed string.
        /// </returns>
        public static string PrepareScriptString(string text, bool encloseWithinQuotes)
        {
            if (string.IsNullOrEmpty(text)) return text;
            string result = text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\n", "\\n")
                                .Replace("\r", "").Replace("</", "<\\/");

            if (string.IsNullOrEmpty(result))
            {
                return string.Empty;
            }
            return encloseWithinQuotes ? "\"" + result + "\"" : result;
        }

        /// <summary>
        /// Converts a string array to a GUIDs list.
        /// </summary>
        /// <param name="strs">
        /// The string array to convert.
        /// </param>
        /// <returns>
        /// Returns a Guid list, which contains all successfully converted values, converted from the passed array.
        /// </returns>
        public static List<Guid> ParseStringArrayToGuids(string[] strs)
        {
            List<Guid> guids = new List<Guid>();
            foreach (string str in strs)
            {
                Guid id = ConvertHelper.ParseGuid(str, Guid.Empty);
                if (id != Guid.Empty)
                {
                    guids.Add(id);
                }
            }
            return guids;
        }

        /// <summary>
        /// Converts a string List to a array as javascript variable
        /// </summary>
        /// <param name="list">
        /// The string List to convert.
        /// </param>
        /// <returns>
        /// Returns a string formated as javascript array variable.
        /// </returns>
        public static string ConvertListToJSArrayVariable(List<string> list)
        {
            List<string> preparedList = new List<string>();

            list.ForEach(listItem =>
            {
                preparedList.Add(string.Format("'{0}'", PrepareScriptString(listItem, false)));
            });

            return string.Format("[{0}];", string.Join(",", preparedList.ToArray()));
        }

        /// <summary>
        /// Helper method, which converts a collection of string values to collection of System.Guid.
        /// </summary>
        /// <param name="ids">
        /// An array of string values to be converted.
        /// </param>
        /// <returns>
        /// A GUID list.
        /// </returns>
        public static List<System.Guid> ConvertStringsToGuidArray(string[] ids)
        {
            List<System.Guid> tubulatorGuids = new List<System.Guid>();
            foreach (string id in ids)
            {
                System.Guid lid = ConvertHelper.ParseGuid(id, System.Guid.Empty);
                if (lid != System.Guid.Empty)
                {
                    tubulatorGuids.Add(lid);
                }
            }
            return tubulatorGuids;
        }

        /// <summary>
        /// Prepares a string from the text parameter for HTML-coding, e.g. adds html-tags for new lines.
        /// </summary>
        /// <param name="text">
        /// The string to prepare.
        /// </param>
        /// <returns>
        /// Returns a string, which contains the converted version of the passed parameter.
        /// </returns>
        public static string PrepareHtmlString(string text)
        {
            return text.Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r\n", "<br>").Replace("\n", "<br>");
        }

        /// <summary>
        /// Prepares a string from the text parameter for HTML-coding, e.g. adds html-tags for new lines and keeps anchors.
        /// </summary>
        /// <param name="text">
        /// The string to prepare.
        /// </param>
        /// <returns>
        /// Returns a string, which contains the converted version of the passed parameter.
        /// </returns>
        public static string PrepareHtmlStringWithAnchors(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            text = text.Replace("[^{", "[^&#123;").Replace("}^]", "&#125;^]");
            var anchors = new Regex("<(a[^>]+)>([^<]+)<(/a)>", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            text = anchors.Replace(text, m => IsUnsafeAnchor(m.Groups[1].Value) ? m.Value : m.Result("[^{$1}^]$2[^{$3}^]"));
            text = PrepareHtmlString(text);
            text = text.Replace("[^{", "<").Replace("}^]", ">");

            return text;
        }

        private static bool IsUnsafeAnchor(string attributes)
        {
            string decoded = HttpUtility.HtmlDecode(attributes);
            string compact = Regex.Replace(decoded, @"[\s\x00-\x1f]", "");
            return Regex.IsMatch(decoded, @"[\s/""']on\w+\s*=", RegexOptions.IgnoreCase)
                || Regex.IsMatch(compact, @"script(:|&)|&#", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Helper method, which returns cutted string.
        /// </summary>
        /// <param name="str">
        /// String for cutting.
        /// </param>
        /// <param name="maxLength">
        /// Maximum length.
        /// </param>
        /// <returns>
        /// Cutted string.
        /// </returns>
        public static string CutString(string str, int maxLength)
        {
            return CutString(str, maxLength, string.Empty);
        }

        /// <summary>
        /// Helper method, which returns cutted string.
        /// </summary>
        /// <param name="str">
        /// String for cutting.
        /// </param>
        /// <param name="maxLength">
        /// Maximum length.
        /// </param>
        /// <param name="endingSymbol">
        /// Ending symbol.
        /// </param>
        /// <returns>
        /// Cutted string.
        /// </returns>
        public static string CutString(string str, int maxLength, string endingSymbol)
        {
            return str.Truncate(maxLength, endingSymbol);
        }

        /// <summary>
        /// Helper method which defines a criteria expression based on criteria value.
        /// </summary>
        /// <param name="columnName">
        /// Sql syntax for 'Like' request at server.
        /// </param>
        /// <param name="criteria">
        /// A string for criteria.
        /// Can include, e.g. for full-text search: 'test1 test2'
        /// </param>
        /// <param name="combineType">
        /// Combine type.
        /// </param>
        /// <remarks>
        /// If 'column name' or 'criteria' is null or empty, return "1 = 1" expression.
        /// e.g: Name LIKE 'test1 test2'
        /// </remarks>
        /// <returns>
        /// Returns where expression.
        /// </returns>
        public static string DefineLikeSearchCriteria(string columnName, string criteria, CombineType combineType)
        {
            var expressionValue = "1 = 1";

            if (!string.IsNullOrEmpty(columnName) && !string.IsNullOrEmpty(criteria))
            {
                List<string> expressions = new List<string>();
                string preparedCriteria = criteria.Trim().Replace("'","''");

                if (combineType == CombineType.Exact)
                {
                    expressionValue = string.Format("{0} Like '%{1}%'", columnName, preparedCriteria);
                }
                else
                {
                    string[] criterionValue = Regex.Split(preparedCriteria, @"\s+");
                    foreach (string criterionItem in criterionValue)
                    {
                        expressions.Add(string.Format("{0} Like '%{1}%'", columnName, criterionItem));
                    }

                    expressionValue = string.Join(combineType == CombineType.Or ? " OR " : " AND ", expressions.ToArray());
                }
            }
            
            return expressionValue;
        }

        /// <summary>
        /// Converts an enum to a javascript object
        /// </summary>
        /// <typeparam name="T">
        /// The template type
        /// </typeparam>
        /// <returns>
        /// Returns a string formated as javascript object.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// If the generic type is not enum.
        /// </exception>
        public static string ConvertEnumToJsObject<T>()
        {
            if (!typeof(T).IsEnum) throw new ArgumentException("enumType must be an enumerated type");
            Type baseType = Enum.GetUnderlyingType(typeof(T));
            List<string> enumItems = new List<string>();

            foreach(var item in Enum.GetValues(typeof(T)))
            {
                enumItems.Add(string.Format("{0}:{1}", item, Convert.ChangeType(item, baseType)));
            }

            return string.Format("{{{0}}}", string.Join(",", enumItems.ToArray()));
        }
    }
}
