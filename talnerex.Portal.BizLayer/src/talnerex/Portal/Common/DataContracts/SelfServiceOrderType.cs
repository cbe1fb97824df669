namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// Kind of a self-service order, stored as int in the order's Type column and the bookings'
    /// OrderType. Several names the callers use stand for one kind.
    /// </summary>
    public enum SelfServiceOrderType
    {
        NotSet = -1,
        Request = 0,
        New = Request,
        FromServiceCatalog = Request,
        ServiceCatalog = Request,
        Installation = 1,
        Install = Installation,
        Order = Installation,
        Uninstallation = 2,
        Remove = Uninstallation,
        UninstallApplication = Uninstallation,
        Uninstall = Uninstallation,
        Decommission = Uninstallation,
        ReturnOrder = Uninstallation,
        UnassignService = Uninstallation,
        Repair = 3,
        RepairOrder = Repair,
        AdjustmentOrder = 4,
        Adjustment = AdjustmentOrder,
        Rebook = AdjustmentOrder,
        IndividualRebookOrder = AdjustmentOrder,
        SourcingReorder = AdjustmentOrder,
        Return = 5,
        ChangeRequestRebooking = 6
    }
}
