namespace talnerex.SPS.DataLayer.Entity
{
    /// <summary>
    /// State of a service (SPSCommonClassBase.State); 1012 is the active (operational) state.
    /// </summary>
    public enum ServiceState
    {
        AvailableForOrdering = 1012
    }
}
