/*
 * Loads an ILicenseProvider once in the static constructor. Developer mode is reported as whether
 * that provider licenses a fixed feature key; a missing provider or any thrown exception counts as
 * false.
 */
using System;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Licensing;

namespace talnerex.SPS.DataLayer {
    public static class LicensingProvider {

        private static readonly ILicenseProvider LicenseProvider;

        static LicensingProvider() {
            LicenseProvider = DynamicInstanceProvider.Load<ILicenseProvider>(
                "talnerex.SPS.Licensing",
                "talnerex.SPS.Licensing.Provider");
        }

        public static bool GetDeveloperMode() {
            try {
                if (LicenseProvider == null) {
                    return false;
                }
                var result = LicenseProvider.IsLicensed("m42InternalDEV");
                return result;
            }
            catch (Exception) {
                return false;
            }
        }
    }
}
