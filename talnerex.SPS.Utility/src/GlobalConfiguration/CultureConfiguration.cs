/*
 * Loads the console, portal and mail language lists and their three default languages from the
 * regional-settings global configuration. It also makes the mail default the process-wide default
 * culture. Reload runs the whole load, and the properties stay null until it has been called once.
 * Each list comes from one query over SPSSystemCultureClassBase filtered through a relation table,
 * and each default comes from the same query run against the regional-settings class.
 */
using Valnonex.Common.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using Valnonex.Contracts.Platform.Globalization;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Security;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public class CultureConfiguration : ICultureConfiguration
    {
        #region Constant Definitions
        private const string _culturename = "CultureName";

        private const string _culturelocaleiso = "CultureLocaleISO";

        private const string _countryflag = "CountryFlag";

        private const string _languageflag = "LanguageFlag";

        private const string _languageSymbol = "LanguageSymbol";

        /// <summary>
        /// Each of the three attribute constants names the relation column that points to a
        /// culture. Each pairs with the relation table named below it.
        /// </summary>
        private const string _regionalSettingsConsoleRelationAttr = "RegionalSettingsSupportedCultures";

        private const string _regionalSettingsPortalRelationAttr = "RegionalSettingsSupportedCatalogCultures";

        private const string _regionalSettingsMailRelationAttr = "GlobalConfigurationRegionalSettingsSupportedMailCultures";

        //relation from Valnonex.Contracts.Platform.Globalization.SPSGlobalConfigurationClassRegionalSettings: RegionalSettingsSupportedCultures
        private const string _consoleSettingsRelationName = "SchemaRelation-SPSGlobalConfigurationClassRegionalSettings2SPSSystemCultureClassBase";

        //relation from Valnonex.Contracts.Platform.Globalization.SPSGlobalConfigurationClassRegionalSettings: RegionalSettingsSupportedCatalogCultures
        private const string _portalSettingsRelationName = "SchemaRelation-SPSGlobalConfigurationClassRegionalSettings2SPSSystemCultureClassBase0";

        //relation from Valnonex.Contracts.Platform.Globalization.SPSGlobalConfigurationClassRegionalSettings: GlobalConfigurationRegionalSettingsSupportedMailCultures
        private const string _mailSettingsRelationName = "SchemaRelation-SPSGlobalConfigurationClassRegionalSettings2SPSSystemCultureClassBase1";
        #endregion

        public LanguageInfo DefaultConsoleLanguage { get; private set; }
        public LanguageInfo DefaultMailLanguage { get; private set; }
        public LanguageInfo DefaultPortalLanguage { get; private set; }
        public IEnumerable<LanguageInfo> ConsoleSupportedLanguages => _consoleLanguages;

        public IEnumerable<LanguageInfo> PortalSupportedLanguages => _portalLanguages;

        public IEnumerable<LanguageInfo> MailSupportedLanguages => _mailLanguages;

        public void Reload()
        {
            Load();
        }

        /// <summary>
        /// Takes the first culture linked through the given attribute of the regional settings.
        /// When the query fails (null) or finds nothing, a built-in en-US entry is returned, so the
        /// defaults are never null.
        /// </summary>
        private static LanguageInfo LoadLanguage(string attrName)
        {
            //relation from Valnonex.Contracts.Platform.Globalization.SPSGlobalConfigurationClassRegionalSettings: DefaultCulture
            return Load("SPSGlobalConfigurationClassRegionalSettings", attrName)?.FirstOrDefault() ??
                   new LanguageInfo(new Guid("E39C8A76-0940-E311-B2BE-005056B40022"), "en-US", "en", "English",
                       "/WM/Images/icons/16x16/flag_usa.png");
        }

        /// <summary>
        /// Sets a system SpsPrincipal on the current thread only when the current principal is not
        /// already an SpsPrincipal, so the query below runs with a principal of that type.
        /// </summary>
        private static void CreateFakeSpsPrincipa()
        {
            if (Thread.CurrentPrincipal is SpsPrincipal == false)
            {
                Thread.CurrentPrincipal = new SpsPrincipal(new SpsIdentity("System", Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty));
            }
        }

        /// <summary>
        /// Selects the cultures whose ID appears in column attrName of table ddName, with the
        /// country flag, language flag and language symbol fetched by subqueries. The column
        /// aliases match the constants read back for each row. On error it logs and returns null,
        /// so a failed supported-language list is null rather than empty.
        /// </summary>
        private static IReadOnlyList<LanguageInfo> Load(string ddName, string attrName)
        {
            CreateFakeSpsPrincipa();
            using (new SpsBizLogicSecurityContext())
            {
                //relation from Valnonex.Contracts.Platform.Globalization.SPSSystemCultureClassBase: CountryFlags, Language
                const string fileds = @"ID, Name as CultureName, Locale as CultureLocaleISO,
							SubQuery(SPSLocationPickupCountry as country, country.Image, base.Country=country.value) as CountryFlag,
		                    SubQuery(SPSSystemPickupLanguage as langPickup, langPickup.Image, base.Language=langPickup.Value) as LanguageFlag,
							SubQuery(SPSSystemPickupLanguage as langPickup, langPickup.CultureSymbol, base.Language=langPickup.Value) as LanguageSymbol";

                try
                {
                    var tbl = FragmentRequestBase.SimpleLoad(
                        SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSystemCultureClassBase"), fileds,
                        $"EXISTS(SubQuery([{ddName}] as rel, rel.id, base.id = rel.{attrName}))");
                    // ToArray runs the query here, inside the try block and the security context,
                    // rather than later when the result is enumerated.
                    return tbl.Rows.Cast<DataRow>().Select(row => new LanguageInfo(
                        row.Field<Guid>("ID")
                        , row.Field<string>(_culturelocaleiso)
                        , row.Field<string>(_languageSymbol)
                        , row.Field<string>(_culturename)
                        , row.Field<string>(_countryflag))
                    {
                        LanguageFlagImagePath = row.Field<string>(_languageflag)
                    }).ToArray();
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                    return null;
                }
            }
        }

        private static IReadOnlyList<LanguageInfo> LoadPortalLanguages()
        {
            return Load(_portalSettingsRelationName, _regionalSettingsPortalRelationAttr);
        }

        private static IReadOnlyList<LanguageInfo> LoadConsoleRegionalSettings()
        {
            return Load(_consoleSettingsRelationName, _regionalSettingsConsoleRelationAttr);
        }

        private static IReadOnlyList<LanguageInfo> LoadMailRegionalSettings()
        {
            return Load(_mailSettingsRelationName, _regionalSettingsMailRelationAttr);
        }

        private void Load()
        {
            _consoleLanguages = LoadConsoleRegionalSettings();
            _portalLanguages = LoadPortalLanguages();
            _mailLanguages = LoadMailRegionalSettings();
            DefaultConsoleLanguage = LoadLanguage("DefaultCulture");
            DefaultPortalLanguage = LoadLanguage("DefaultCatalogCulture");
            DefaultMailLanguage = LoadLanguage("DefaultMailCulture");

            // The mail default, not the console default, becomes the default culture and UI
            // culture for threads that have not set their own.
            CultureInfo.DefaultThreadCurrentCulture = DefaultMailLanguage.Culture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture;
        }

        private IReadOnlyList<LanguageInfo> _portalLanguages;

        private IReadOnlyList<LanguageInfo> _consoleLanguages;

        private IReadOnlyList<LanguageInfo> _mailLanguages;
    }
}
