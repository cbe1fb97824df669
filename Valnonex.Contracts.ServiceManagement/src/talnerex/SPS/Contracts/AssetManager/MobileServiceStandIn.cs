// Stand-in for the mobile device management connector and its server, which are not on these
// machines. It keeps the managed devices in memory for the running process: every device id is taken
// as enrolled until a wipe removes it from management; an action succeeds on an enrolled device.
using System;
using System.Collections.Generic;

namespace talnerex.SPS.Contracts.AssetManager
{
    public class MobileServiceStandIn : IMobileService
    {
        // Devices a wipe took out of management.
        private static readonly HashSet<Guid> Wiped = new HashSet<Guid>();

        public bool ClearPasscode(Guid mobileDeviceId) => Apply(mobileDeviceId, false);

        public bool CorporateWipe(Guid mobileDeviceId) => Apply(mobileDeviceId, true);

        public bool FullWipe(Guid mobileDeviceId) => Apply(mobileDeviceId, true);

        public bool LocateDeviceOnMap(Guid mobileDeviceId) => Apply(mobileDeviceId, false);

        public bool LockDevice(Guid mobileDeviceId) => Apply(mobileDeviceId, false);

        public bool RetrieveCurrentInfo(Guid mobileDeviceId) => Apply(mobileDeviceId, false);

        public bool SendMessage(Guid mobileDeviceId, string message)
        {
            return !string.IsNullOrWhiteSpace(message) && Apply(mobileDeviceId, false);
        }

        /// <summary>
        /// Carries the action out on a device under management; false for no device or one that
        /// a wipe took out of management.
        /// </summary>
        private static bool Apply(Guid mobileDeviceId, bool wipe)
        {
            if (mobileDeviceId == Guid.Empty)
                return false;
            lock (Wiped)
                return wipe ? Wiped.Add(mobileDeviceId) : !Wiped.Contains(mobileDeviceId);
        }
    }
}
