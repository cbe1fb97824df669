/*
 * Exposes the documentation settings as static properties. Each property reads one configuration
 * key through Provider.Instance and returns a built-in default when the key is absent. Values are
 * read again on every access rather than cached. HelpConfigurationUrlHelper combines them into
 * help links.
 */
using talnerex.SPS.Config;

namespace talnerex.SPS.Utility.HelpConfiguration
{
    public class HelpConfiguration
    {
        public static string OnlineDocumentationBaseUrl
        {
            get
            {
                return Provider.Instance.
                    GetString("valnonex.WPM.Documentation-DocumentationBaseUrl", "http://helpfiles.example");
            }
        }

        /// <summary>
        /// Used as the middle part of the help path, joined with the language code as
        /// "&lt;version&gt;_&lt;LANG&gt;".
        /// </summary>
        public static string Version
        {
            get
            {
                return Provider.Instance.GetString("valnonex.WPM.Documentation-DocumentationVersion", "2014");
            }
        }

        public static string KnowledgeBaseSearchURL
        {
            get
            {
                // The {searchwords} placeholder is replaced by
                // HelpConfigurationUrlHelper.GetKnowledgeBaseSearchUrl.
                return Provider.Instance.GetString("valnonex.WPM.Documentation-KnowledgeBaseSearchURL", "search-{searchwords}");
            }
        }

        public static string KnowledgeBaseURL
        {
            get
            {
                // The {KBID} placeholder is replaced by
                // HelpConfigurationUrlHelper.GetKnowledgeBaseUrl.
                return Provider.Instance.GetString("valnonex.WPM.Documentation-KnowledgeBaseURL", "WM/CWM/SVS_INST/Troubleshooting/{KBID}.htm");
            }
        }

        public static string InstallationManualURL
        {
            get
            {
                return Provider.Instance.GetString("valnonex.WPM.Documentation-InstallationManualURL", "WM/CWM/SVS_INST/INST_Installation.htm");
            }
        }

        public static string WorkflowDesignerManualURL
        {
            get
            {
                return Provider.Instance.GetString("valnonex.WPM.Documentation-WorkflowDesignerManualURL", "WM/CWM/SVS_ADM/Workflows/WF_Des/ADM_WF_Designer.htm");
            }
        }

        public static string OnlineManualsURL
        {
            get
            {
                return Provider.Instance.GetString("valnonex.WPM.Documentation-OnlineManualsURL", "WM/DORVEVEL_WM.htm");
            }
        }

        public static string LocalDocumentationBaseUrl
        {
            get
            {
                return Provider.Instance.GetString("valnonex.WPM.Documentation-LocalDocumentationBaseUrl", "~/Help");
            }
        }

        public static string OnlineDocumentationHomePage
        {
            get
            {
                return Provider.Instance.
                    GetString("valnonex.WPM.Documentation-DocumentationHomePage", "RENVILIO_WebDocu.htm");
            }
        }

        public static string DefaultCulture
        {
            get
            {
                // Upper-cased so it compares equal to the helper's upper-cased language codes.
                return Provider.Instance.
                    GetString("valnonex.WPM.Documentation-DefaultCulture", "EN").ToUpperInvariant();
            }
        }

        public static string SupportedCultures
        {
            get
            {
                // A comma-separated, upper-cased list. GetHelpUrl checks a language against it
                // with string Contains.
                return Provider.Instance.
                    GetString("valnonex.WPM.Documentation-SupportedCultures", "EN,DE").ToUpperInvariant();
            }
        }
    }
}
