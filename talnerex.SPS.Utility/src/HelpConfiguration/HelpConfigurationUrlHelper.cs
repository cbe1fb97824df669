/*
 * Builds help URLs from HelpConfiguration. GetHelpUrl forms the language-specific home page
 * address, and the manual and knowledge-base methods append a page after '#'. Overloads without a
 * language use the current thread's UI culture.
 */
using System.Threading;

namespace talnerex.SPS.Utility.HelpConfiguration
{
    public class HelpConfigurationUrlHelper
    {
        public static string GetHelpUrl()
        {
            return GetHelpUrl(CurrentCulture);
        }

        public static string GetHelpUrl(string lang)
        {
            // An empty language, or one not found in SupportedCultures, is replaced by
            // DefaultCulture.
            if(string.IsNullOrEmpty(lang) || !HelpConfiguration.SupportedCultures.Contains(lang.ToUpperInvariant()))
            {
                lang = HelpConfiguration.DefaultCulture;
            }

            // Slashes are trimmed from each part so joining with '/' gives no doubled separators.
            // For example, base "B/", version "V", lang "de" and page "/H" give "B/V_DE/H".
            return string.Format("{0}/{1}_{2}/{3}",
                                 HelpConfiguration.OnlineDocumentationBaseUrl.Trim(new char[]{'/'}), 
                                 HelpConfiguration.Version.Trim(new char[]{'/'}),
                                 lang.ToUpper(),
                                 HelpConfiguration.OnlineDocumentationHomePage.Trim(new char[]{'/'}));
        }

        public static string GetOnlineManualsUrl()
        {
            return GetOnlineManualsUrl(CurrentCulture);
        }

        public static string GetOnlineManualsUrl(string lang)
        {
            return "https://help.example/40Service_Management";
        }

        public static string GetInstallationManualUrl()
        {
            return GetInstallationManualUrl(CurrentCulture);
        }

        public static string GetInstallationManualUrl(string lang)
        {
            return string.Format("{0}#{1}", GetHelpUrl(lang), HelpConfiguration.InstallationManualURL);
        }

        public static string GetWorkflowDesignerManualUrl()
        {
            return GetWorkflowDesignerManualUrl(CurrentCulture);
        }

        public static string GetWorkflowDesignerManualUrl(string lang)
        {
            return string.Format("{0}#{1}", GetHelpUrl(lang), HelpConfiguration.WorkflowDesignerManualURL);
        }

        public static string GetKnowledgeBaseSearchUrl(string searchWords)
        {
            // The placeholder is replaced after the whole URL is built. The language always comes
            // from the current UI culture.
            return string.Format("{0}#{1}", GetHelpUrl(), HelpConfiguration.KnowledgeBaseSearchURL).Replace("{searchwords}", searchWords);
        }

        public static string GetKnowledgeBaseUrl(string knowledgeBaseId)
        {
            return string.Format("{0}#{1}", GetHelpUrl(), HelpConfiguration.KnowledgeBaseURL).Replace("{KBID}", knowledgeBaseId);
        }

        /// <summary>
        /// The two-letter ISO code of the UI culture, upper-cased, for example "DE" for German.
        /// </summary>
        private static string CurrentCulture
        {
            get { return Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant(); }
        }
    }
}
