namespace Valnonex.Contracts.Common.ConfigurationProject
{
    /// <summary>
    /// Represents supported script types.
    /// </summary>
    public enum SetupDirectiveScriptTypes
    {
        /// <summary>
        /// SQL.
        /// </summary>
        Sql = 1,

        /// <summary>
        /// PowerShell.
        /// </summary>
        PowerShell = 2
    }
}
