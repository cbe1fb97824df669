/*
 * Tells an argument (0) from a variable (1).
 */
namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    public enum VariableType
    {
        Argument = 0,
        Variable = 1
    }
}
