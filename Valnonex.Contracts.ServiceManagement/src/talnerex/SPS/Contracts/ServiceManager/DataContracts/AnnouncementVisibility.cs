namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Stored in the Visible column of an announcement: 1 shows it always, 2 only inside its
    /// VisibleFrom/VisibleUntil window. The portal names each value two ways.
    /// </summary>
    public enum AnnouncementVisibility
    {
        WithoutLimitations = 1,
        Infinitely = WithoutLimitations,
        Range = 2,
        Intervallically = Range
    }
}
