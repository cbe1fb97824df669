/*
 * Fixes this data source kind to Json. Type is serialized under the name "Type", and its empty
 * setter drops any incoming value.
 */
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.DataSource
{
    /// <summary>
    /// Data source of JSON data.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public sealed class JsonDataSource : GenericDataSource
    {
        [DataMember(Name = "Type")]
        public override DataSourceType Type
        {
            get { return DataSourceType.Json; }
            protected set
            { }
        }
    }
}
