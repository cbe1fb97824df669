using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.DataSource.HistoryDataSource
{
    /// <summary>
    /// Data source over the locally kept history data.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public sealed class HistoryDataSource : GenericDataSource
    {
        [DataMember(Name = "Type")]
        public override DataSourceType Type
        {
            get { return DataSourceType.History; }
            protected set
            { }
        }
    }
}
