namespace Valnonex.Contracts.Platform.Maintenance
{
    /// <summary>
    /// Database maintenance operations.
    /// </summary>
    public interface IDbMaintenanceService
    {
        /// <summary>
        /// Recreates all indexes in the database.
        /// </summary>
        /// <param name="fragmentationThreshold">
        /// Specifies the minimum percentage of fragmentation, after that table or index will be reorganized.
        /// E.g. if 30 is specified, only indexes with min 30% fragmentation will be rebuilt
        /// If 0 all indexes will be rebuilt.
        /// </param>
        void ReorganizeIndexes(int fragmentationThreshold);

        /// <summary>
        /// Updates statistics in MS SQL.
        /// </summary>
        void UpdateStatistics();
    }
}
