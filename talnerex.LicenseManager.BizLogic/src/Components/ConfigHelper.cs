using Valnonex.Common;
using talnerex.SPS.Config;

namespace talnerex.LicenseManager.BizLogic.Components
{
    /// <summary>
    /// License management switches read from SPS.config.
    /// </summary>
    internal static class ConfigHelper
    {
        internal const string DisableLcmSettingName = "talnerex.LicenseManager-disableLCM";

        /// <summary>
        /// False when 'talnerex.LicenseManager-disableLCM' is set to true; the long running license
        /// processes then do not start.
        /// </summary>
        public static bool EnableLongRunningPocesses
        {
            get { return !ConvertHelper.ParseBool(Provider.Settings[DisableLcmSettingName], false); }
        }
    }
}
