namespace talnerex.ServiceManager.BizLogic
{
    /// <summary>
    /// Type of Message that want to log into log file
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Debug type
        /// </summary>
        DEBUG,
        /// <summary>
        /// Info type
        /// </summary>
        INFO,
        /// <summary>
        /// Error type
        /// </summary>
        ERROR,
        /// <summary>
        /// Warning type
        /// </summary>
        WARN
    }
}
