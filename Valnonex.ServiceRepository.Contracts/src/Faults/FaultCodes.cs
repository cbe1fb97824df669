/*
 * Service fault codes: maintenance mode (0) and component not actual (1).
 */
namespace Valnonex.ServiceRepository.Contracts.Faults
{
    public enum FaultCodes
    {
        ApplicationInMaintenanceMode,
        ComponentIsNotActual
    }
}
