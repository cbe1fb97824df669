/*
 * Holds a sync object name whose Global prefix makes it machine-wide.
 */
namespace talnerex.LicenseManager.BizLogic
{
    public class Constants
    {
        public static string FingerprintAssignmentGlobalSyncName = @"Global\0C5F2770-1086-4771-8460-BC5D4E1CBCDF";

    }
}
