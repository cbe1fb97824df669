/*
 * Component states stored as the fixed codes 10101, 10102 and 10104.
 */
namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    public enum ComponentState
    {
        New = 10101,
        Active = 10102,
        Inactive = 10104
    }
}
