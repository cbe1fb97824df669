using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

using talnerex.SPS.BizLayer.Common.Tabulators;

namespace talnerex.Portal.UI.Utility
{
    /// <summary>
    /// Contains System Portal / Enterprise application url construca methods.
    /// </summary>
    public static class UrlHelper
	{
		/// <summary>
		/// Base virtual folder for selected SPS application.
		/// </summary>
		public static readonly string BaseVirtualFolder = VirtualPathUtility.ToAbsolute("~/Portal");

		/// <summary>
		/// BuildUrlForTabulator
		/// </summary>
		/// <param name="tabulatorInfo"></param>
		/// <returns></returns>
		public static string BuildUrlForTabulator(TabulatorInfo tabulatorInfo)
		{
			return BuildUrlForTabulator(tabulatorInfo, null);
		}

		/// <summary>
		/// Builds the "normalized" url for passed parameter.  
		/// If neccessary, will set url to default StaticConteintContainer or print empty string.
		/// </summary>
		/// <param name="tabulatorInfo"><see cref="TabulatorInfo"/> object</param>
		/// <param name="parameters">Parameters pairs for creating url</param>
		/// <returns>built url</returns>
		public static string BuildUrlForTabulator(TabulatorInfo tabulatorInfo, params string[] parameters)
		{
			if (tabulatorInfo == null)
				throw new ArgumentNullException("tabulatorInfo");

			List<string> parametersList = new List<string>();

			if (parameters != null)
				parametersList.AddRange(parameters);
			parametersList.AddRange(new[] { "TabulatorID", tabulatorInfo.TabulatorID.ToString() });

			string url = tabulatorInfo.Url;

			if (String.IsNullOrEmpty(url))
			{
				if (tabulatorInfo.TypeID == Constants.TypeIdStaticContent || !String.IsNullOrEmpty(tabulatorInfo.StaticContent))
				{
                    url = "/Pages/CustomForm/StaticContentContainer.aspx";
				}
				else
				{
					return String.Empty;
				}
			}

			if (CheckIsAbsoluteLink(url))
			{
                url = "/Pages/CustomForm/ExternalContentContainer.aspx";
			}
			else
			{
				int i = url.IndexOf("/SPS/Forms/Search.aspx", StringComparison.CurrentCultureIgnoreCase);

				if (i > -1)
				{
                    url = url.Replace(url.Substring(i + 5, 5), "Portal/SecurePages");
				}
			}

			url = UrlHelper.BuildUrl(url, parametersList.ToArray());

			return url;
		}
      
        public static string BuildUrl(string url, params string[] parameters)
		{
			if (String.IsNullOrEmpty(url))
				return String.Empty;

			StringBuilder sb = new StringBuilder();

			if (!url.StartsWith(UrlHelper.BaseVirtualFolder, StringComparison.CurrentCultureIgnoreCase))
			{
				sb.Append(UrlHelper.BaseVirtualFolder);
				if (!url.StartsWith("/"))
					sb.Append("/");
			}

			sb.Append(url);

			sb.Append(url.IndexOf("?") != -1 ? "&" : "?");

			if (parameters != null)
			{
				for (int i = 0; i < parameters.Length; i += 2)
				{
					if (i > 0)
						sb.Append("&");

					string value = String.Empty;
					if (i + 1 < parameters.Length)
						value = !String.IsNullOrEmpty(parameters[i + 1]) ? HttpUtility.UrlEncode(parameters[i + 1]) : String.Empty;

					sb.AppendFormat("{0}={1}", parameters[i], value);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Appends parameter to url string
		/// </summary>
		/// <param name="url">Target url</param>
		/// <param name="parameter">New query string parameter: name=value</param>
		/// <returns>Produced url</returns>
		public static string AddParameterToUrl(string url, string parameter)
		{
			string result = url;
			if (!String.IsNullOrEmpty(url) && !String.IsNullOrEmpty(parameter) && !url.Contains(parameter))
			{
				string pattern = url.IndexOf("?") == -1 ? "{0}?{1}" : "{0}&{1}";
				result = String.Format(pattern, url, parameter);
			}
			return result;
		}

		private static bool CheckIsAbsoluteLink(string url)
		{
			Uri uriResult;
			return Uri.TryCreate(url, UriKind.Absolute, out uriResult);
		}
	}
}
