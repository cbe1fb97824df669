namespace talnerex.SPS.Instrumentation
{
    /// <summary>
    /// Logger with format-string methods, as handed out by <see cref="LoggerManager.GetLog"/>.
    /// </summary>
    public interface ILogger : Valnonex.Common.ILog
    {
    }
}
