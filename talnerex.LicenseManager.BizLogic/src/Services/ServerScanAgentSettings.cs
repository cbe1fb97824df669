namespace talnerex.LicenseManager.BizLogic.Services
{
    /// <summary>
    /// Settings of the server scan agent that reports applications; its name stands in as the creator
    /// of fingerprints that arrive without one.
    /// </summary>
    public static class ServerScanAgentSettings
    {
        public const string ApplicationName = "Server Scan Agent";
    }
}
