namespace talnerex.SPS.Licensing.Enumerations
{
    /// <summary>
    /// How a certificate counts its licences.
    /// </summary>
    public enum LicenseMethod
    {
        Unknown = 0,
        Named = 1,
        Concurrent = 2,
        Device = 3
    }
}
