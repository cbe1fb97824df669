namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// An order process the portal defines itself, by the number its orders and bookings carry
    /// as order type.
    /// </summary>
    public sealed class PredefinedOrderProcess
    {
        public PredefinedOrderProcess(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }
    }

    /// <summary>
    /// The predefined order processes beyond the kinds of SelfServiceOrderType: prolonging a
    /// service takes the next order type number.
    /// </summary>
    public static class PredefinedOrderProcesses
    {
        public static readonly PredefinedOrderProcess ProLongService = new PredefinedOrderProcess((int)SelfServiceOrderType.ChangeRequestRebooking + 1, "ProLongService");
    }
}
