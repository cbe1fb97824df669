// ReSharper disable once CheckNamespace
namespace Valnonex.Common.Db
{
    /// <summary>
    /// Identifies which of the product's databases a connection targets.
    /// </summary>
    public enum DatabaseType
    {
        Unknown,
        Main,
        History,
        Warehouse,
        ReferenceCurrentVersion,
        ReferenceNewVersion,

        /// <summary>
        /// Persistence DB, used by Jobdispatcher.
        /// </summary>
        Persistence,
        Monitoring
    }
}
