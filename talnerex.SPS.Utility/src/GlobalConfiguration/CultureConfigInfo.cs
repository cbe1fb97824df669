/*
 * Wraps a CultureConfiguration and exposes its default and supported languages for the console,
 * portal and mail. SupportedLanguages is rebuilt on every access: it keeps one entry per
 * two-letter ISO language from the console list and picks a flag image for each. Reload hands off
 * to the wrapped configuration, so every property reflects its latest state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Valnonex.Contracts.Platform.Globalization;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public class CultureConfigInfo
    {
        private const string _defaultPickupImage = "/WM/Images/icon16_anytype.gif";
        /// <summary>
        /// Internal, so instances are created only within this assembly, such as the one
        /// ConfigurationAttributes holds and reloads.
        /// </summary>
        internal CultureConfigInfo()
        {
            CultuteConfiguration = new CultureConfiguration();
        }
        protected CultureConfiguration CultuteConfiguration { get; }

        public IEnumerable<LanguageInfo> SupportedCultures => SupportedLanguages;
        public IEnumerable<LanguageInfo> SupportedLanguages
        {
            get
            {
                //Copmplexity of the store makes retrieval of the supported culture from database
                //less efective than doing a reverse lookup(from other configuration attributes)
                // that yields an effective culture.
                var supportedIsoLanguages =
                    CultuteConfiguration.ConsoleSupportedLanguages.Select(i => i.Language.TwoLetterISOLanguageName).Distinct().ToArray();
                var retList = new List<LanguageInfo>();
                foreach (var isoLang in supportedIsoLanguages)
                {
                    // Uses the first console entry for each ISO language; with de-DE, de-AT and
                    // en-US listed, German comes from de-DE, and the order follows first
                    // appearance.
                    var languageInfo = CultuteConfiguration.ConsoleSupportedLanguages.First(i => i.Language.TwoLetterISOLanguageName == isoLang);
                    var languageFlagImagePath = languageInfo.LanguageFlagImagePath;
                    var flagImagePath = languageInfo.FlagImagePath;
                    // Uses the language flag unless it is empty or equals the generic default
                    // image, in which case the entry's FlagImagePath is used instead.
                    var defaultFlag = !(string.IsNullOrEmpty(languageFlagImagePath) || languageFlagImagePath.Equals(_defaultPickupImage)) ? languageFlagImagePath : flagImagePath;
                    retList.Add(new LanguageInfo(languageInfo.ID, languageInfo.Culture.Name,languageInfo.Language.Name, languageInfo.Name, defaultFlag));
                }
                return  retList;
            }
        }
        public LanguageInfo DefaultCulture => CultuteConfiguration.DefaultConsoleLanguage;
        public LanguageInfo DefaultMailLanguage => CultuteConfiguration.DefaultMailLanguage;
        public LanguageInfo DefaultPortalLanguage => CultuteConfiguration.DefaultPortalLanguage;

        public IEnumerable<LanguageInfo> PortalSupportLanguages => CultuteConfiguration.PortalSupportedLanguages;
        public IEnumerable<LanguageInfo> MailSupportedLanguages => CultuteConfiguration.MailSupportedLanguages;
        public IEnumerable<LanguageInfo> ConsoleSupportLanguages => CultuteConfiguration.ConsoleSupportedLanguages;

        public void Reload()
        {
            CultuteConfiguration.Reload();
        }
    }
}
