/*
 * Two enumerations: a combine type with And, Or, Exact, and log levels.
 */
namespace talnerex.Portal.UI.Utility
{
    public enum CombineType
    {
        And = 0,
        Or = 1,
        Exact = 2
    }

    public enum LogType
    {
        DEBUG,
        INFO,
        ERROR,
        WARN
    }

}
