namespace talnerex.SPS.Contracts.Connectors.AirWatch
{
    /// <summary>
    /// Action run on a mobile device through the device management connector. The portal sends
    /// the number; some actions go by two names.
    /// </summary>
    public enum MobileDeviceManagementAction
    {
        RetrieveCurrentInfo = 0,
        RetriveInfo = RetrieveCurrentInfo,
        CorporateWipe = 1,
        FullWipe = 2,
        LockDevice = 3,
        ClearPasscode = 4,
        ClearPassCode = ClearPasscode,
        SendMessage = 5,
        LocateDeviceOnMap = 6,
        UnlockDevice = 7
    }
}
