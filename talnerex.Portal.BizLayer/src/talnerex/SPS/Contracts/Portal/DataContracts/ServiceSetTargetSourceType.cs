namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Where a service of a set takes its target from; stored as int (Default = 0).
    /// </summary>
    public enum ServiceSetTargetSourceType
    {
        Default = 0,
        Individual = 1,
        Parent = 2,
        ParentBooking = 3,
        AnotherSetBooking = 4,
        Dependency = 5,
        ShoppingCart = 6,
        ItDeviceGroup = 7
    }
}
