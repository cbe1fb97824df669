using System;
using System.Net;
using Valnonex.Common;
using talnerex.SPS.Config;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.ServiceManager.BizLogic.Utility
{
    /// <summary>
    /// Utility class to retrieve URLs of the installation
    /// </summary>
    public static class URLHelper
    {
        #region Private Members
        /// <summary>
        /// The configured URL wins. Only when it is empty is the discovery setting consulted, and
        /// only when that is empty too is DNS queried.
        /// </summary>
        private static string GetUuxAddress(string url, string suffix)
        {
            if (!string.IsNullOrEmpty(url))
            {
                return EnforceLastSlash(url);
            }

            var hostName = Provider.Instance.GetString("Valnonex.ServiceLayer-discoveryHostName", string.Empty);
            if (string.IsNullOrEmpty(hostName))
            {
                hostName = Dns.GetHostEntry(Dns.GetHostName()).HostName;
            }

            return "http://" + hostName + "/" + suffix + "/";
        }

        private static string EnforceLastSlash(string url)
        {
            var lastChar = url[url.Length - 1];
            if (lastChar.CompareTo('/') != 0 && lastChar.CompareTo('\\') != 0)
            {
                url = url + "/";
            }

            return url;
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Returns the URL to the UUX
        /// </summary>
        public static string GetUuxUrl() => GetUuxAddress(GlobalConfigurationProvider.Instance.GlobalConfiguration.AlertingConfiguration.SuiteUuxUrl, "wm");

        /// <summary>
        /// Provides link to a KBA article by it's ObjectId
        /// </summary>
        public static string GetKbaPreviewUrl(Guid kbaObjectId)
        {
            // The view-options value is a percent-encoded JSON object carrying the object id, the
            // type and the preview view type.
            return $"{GetUuxUrl()}/app-SelfServicePortal?view-options=%7B%22objectId%22:%22{kbaObjectId}%22,%22type%22:%22SVMKBArticleType%22,%22viewType%22:%22preview%22%7D";
        }
        #endregion
    }
}
