/*
 * Data source that points at a search page by Guid; Type always returns SearchPage, and its setter
 * ignores writes.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.DataSource
{
    [System.Serializable]
    [DataContract]
    public sealed class SearchPageDataSource : GenericDataSource
    {
        [DataMember(Name = "SearchPageID")]
        public Guid SearchPageID { get; set; }

        public override DataSourceType Type
        {
            get { return DataSourceType.SearchPage; }
            protected set
            { }
        }
    }
}
