using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.DataSource
{
    /// <summary>
    /// Base of the dashboard data sources; each kind fixes its own Type. The known types let a
    /// Source member carry any of them through the data contract serializers.
    /// </summary>
    [System.Serializable]
    [DataContract]
    [KnownType(typeof(SqlQueryDataSource))]
    [KnownType(typeof(RestDataSource))]
    [KnownType(typeof(JsonDataSource))]
    [KnownType(typeof(HistoryDataSource.HistoryDataSource))]
    [KnownType(typeof(SearchPageDataSource))]
    public abstract class GenericDataSource
    {
        public abstract DataSourceType Type { get; protected set; }
    }
}
