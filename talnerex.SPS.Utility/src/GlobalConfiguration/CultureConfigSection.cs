/*
 * Supplies the default and supported culture strings. Each is read from a named configuration
 * section when one is given, with the built-in constant as the fallback; DefaultCulture reads
 * GlobalConfigurationProvider's system settings and SupportedCultures reads Config.Provider
 * settings.
 */
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    internal class CultureConfigSection
    {
        private const string _supportedCultures = "de,en";

        private const string _defaultCulture = "de-de";

        private readonly string _defaultCultureSection;

        private readonly string _supportedCulturesSection;

        public CultureConfigSection(string defaultCultureSection, string supportedCulturesSection)
        {
            _defaultCultureSection = defaultCultureSection;
            _supportedCulturesSection = supportedCulturesSection;
        }

        public string DefaultCulture
        {
            get
            {
                // An empty section name skips the lookup. Otherwise the constant is passed as the
                // default for a missing value.
                if (!string.IsNullOrEmpty(_defaultCultureSection))
                {
                    return GlobalConfigurationProvider.Instance.SystemSettings.GetString(_defaultCultureSection, _defaultCulture);
                }
                return _defaultCulture;
            }
        }

        public string SupportedCultures
        {
            get
            {
                if (!string.IsNullOrEmpty(_supportedCulturesSection))
                {
                    return Config.Provider.Settings.GetString(_supportedCulturesSection, _supportedCultures);
                }
                return _supportedCultures;
            }
        }
    }
}
