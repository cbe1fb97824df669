/*
 * Data source that runs a SQL query over a chosen connection kind and connection string. Type
 * always returns SqlQuery, and its protected setter discards writes.
 */
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.DataSource
{
    [System.Serializable]
    [DataContract]
    public sealed class SqlQueryDataSource : GenericDataSource
    {
        [DataMember(Name = "Type")]
        public override DataSourceType Type
        {
            get
            {
                return DataSourceType.SqlQuery;
            }
            protected set
            {
            }
        }

        [DataMember(Name = "Query")]
        public string Query { get; set; }
        [DataMember(Name = "ConnectionType")]
        public DataConnectionType ConnectionType { get; set; }
        [DataMember(Name = "ConnectionString")]
        public string ConnectionString { get; set; }


        /// <summary>
        /// Values start at 1, so a ConnectionType left at its default of 0 matches none of the
        /// named members.
        /// </summary>
        public enum DataConnectionType
        {
            U4USuiteOltp = 1,
            U4USuiteDataWarehouse = 2,
            U4USuiteCube = 3,
            Adonet = 4,
            Adomd = 5
        }
    }
}
