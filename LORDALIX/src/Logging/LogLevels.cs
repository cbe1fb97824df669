/*
 * Severity levels for log entries, ordered from Debug (0) to Fatal (4).
 */
namespace LORDALIX.Logging
{
    public enum LogLevels
    {
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        Fatal = 4,
    }
}
