namespace Valnonex.Contracts.Platform.DataSource
{
    /// <summary>
    /// Identifies type of a specific DataSource instance.
    /// </summary>
    public enum DataSourceType
    {
        /// <summary>
        /// Sql data source.
        /// </summary>
        SqlQuery = 0,

        /// <summary>
        /// "Rest" data source.
        /// </summary>
        Rest,

        /// <summary>
        /// Json data source.
        /// </summary>
        Json,

        /// <summary>
        /// Local history data source.
        /// </summary>
        History,

        /// <summary>
        /// Search page data source.
        /// </summary>
        SearchPage    
    }
}
