using System;

namespace talnerex.SPS.Contracts.AssetManager
{
    /// <summary>
    /// Device management actions on a mobile device (by its object id) through the mobile
    /// device management connector; each returns whether the connector carried it out. The
    /// implementation is the connector's, resolved from the container.
    /// </summary>
    public interface IMobileService
    {
        bool ClearPasscode(Guid mobileDeviceId);

        bool CorporateWipe(Guid mobileDeviceId);

        bool FullWipe(Guid mobileDeviceId);

        bool LocateDeviceOnMap(Guid mobileDeviceId);

        bool LockDevice(Guid mobileDeviceId);

        bool RetrieveCurrentInfo(Guid mobileDeviceId);

        bool SendMessage(Guid mobileDeviceId, string message);
    }
}
