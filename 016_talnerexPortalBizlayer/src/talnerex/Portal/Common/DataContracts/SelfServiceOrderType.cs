namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// Kind of a self-service order, stored as int in the order's Type column and the bookings'
    /// OrderType. Several names the callers use stand for one kind.
    /// </summary>
    public enum SelfServiceOrderType
    {
        Request = 0,
        New = Request,
        FromServiceCatalog = Request,
        Installation = 1,
        Uninstallation = 2,
        Remove = Uninstallation,
        UninstallApplication = Uninstallation,
        Repair = 3,
        RepairOrder = Repair,
        AdjustmentOrder = 4,
        Return = 5,
        ChangeRequestRebooking = 6
    }
}
