namespace talnerex.SPS.Contracts.Portal.ComponentContracts
{
    /// <summary>
    /// The shopping cart reminder engine worker as a portal component; callers use it through the
    /// engine host only, so it declares no members.
    /// </summary>
    public interface IShoppingCartReminderWorker
    {
    }
}
