/*
 * Holds the actions allowed on a change; only one is shown: whether a decision may be made.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class ChangeAllowedActions
    {
        public bool Decide { get; set; }
    }
}
