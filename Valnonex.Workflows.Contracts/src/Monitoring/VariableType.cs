/*
 * Tells workflow arguments apart from variables in a tracked Variable.
 */
namespace Valnonex.Workflows.Contracts.Monitoring
{
    public enum VariableType
    {
        Argument,

        Variable
    }
}
