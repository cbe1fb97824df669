/*
 * Implements IGlobalConfigurationService by handing each call to a singleton: Reload goes to
 * GlobalConfigurationProvider, and ReloadPickupTable goes to PickupBroker for the named table.
 */
using talnerex.SPS.DataLayer;
using talnerex.SPS.Engines;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public class GlobalConfigurationWorker : EngineWorker, IGlobalConfigurationService
    {
        public void Reload()
        {
            GlobalConfigurationProvider.Instance.ReloadSettings();
        }

        public void ReloadPickupTable(string pickupName)
        {
            PickupBroker.Instance.ReloadPickupTable(pickupName);
        }
    }
}
