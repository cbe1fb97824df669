// Stand-in for the mobile device management connector and its server, which are not on these
// machines. It keeps the managed devices in memory for the running process: every device id is taken
// as enrolled until a wipe removes it from management; the actions change or read that state.
using System;
using System.Collections.Generic;

namespace talnerex.SPS.Contracts.AssetManager
{
    public class MobileServiceStandIn : IMobileService
    {
        private sealed class Device
        {
            public bool Enrolled = true;
            public bool Locked;
            public bool HasPasscode = true;
            public readonly List<string> Messages = new List<string>();
        }

        private static readonly Dictionary<Guid, Device> Devices = new Dictionary<Guid, Device>();

        public bool ClearPasscode(Guid mobileDeviceId) => Apply(mobileDeviceId, d => d.HasPasscode = false);

        public bool CorporateWipe(Guid mobileDeviceId) => Apply(mobileDeviceId, d => d.Enrolled = false);

        public bool FullWipe(Guid mobileDeviceId) => Apply(mobileDeviceId, d =>
        {
            d.Enrolled = false;
            d.Locked = false;
            d.HasPasscode = false;
            d.Messages.Clear();
        });

        public bool LocateDeviceOnMap(Guid mobileDeviceId) => Apply(mobileDeviceId, d => { });

        public bool LockDevice(Guid mobileDeviceId) => Apply(mobileDeviceId, d => d.Locked = true);

        public bool RetrieveCurrentInfo(Guid mobileDeviceId) => Apply(mobileDeviceId, d => { });

        public bool SendMessage(Guid mobileDeviceId, string message)
        {
            return !string.IsNullOrWhiteSpace(message) && Apply(mobileDeviceId, d => d.Messages.Add(message));
        }

        /// <summary>
        /// Carries the action out on a device under management; false for no device or one that
        /// a wipe took out of management.
        /// </summary>
        private static bool Apply(Guid mobileDeviceId, Action<Device> action)
        {
            if (mobileDeviceId == Guid.Empty)
                return false;
            lock (Devices)
            {
                if (!Devices.TryGetValue(mobileDeviceId, out var device))
                    Devices.Add(mobileDeviceId, device = new Device());
                if (!device.Enrolled)
                    return false;
                action(device);
                return true;
            }
        }
    }
}
