namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Activity type picked for tracked working time (the SVMActivityPickupActivityType values).
    /// </summary>
    public enum ActivityTypeList
    {
    }
}
