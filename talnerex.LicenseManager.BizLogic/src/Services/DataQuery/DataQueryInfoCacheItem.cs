/*
 * Holds one cached data query together with its cache info, localized titles keyed by Guid,
 * display expressions for relation columns keyed by Guid, and the LCIDs whose schema has been
 * loaded.
 */
namespace talnerex.LicenseManager.BizLogic.Services.DataQuery
{
    using Valnonex.Pandora.Contracts.DataQuery;
    using Valnonex.Pandora.Contracts.Internationalization;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DataQueryInfoCacheItem
    {
        public DataQueryInfoCacheItem()
        {
        }

        /// <summary>
        /// Copies through the DataQueryInfo, DataQueryCacheInfo and LocalizationStringValue copy
        /// constructors and builds new dictionaries, arrays and list, so changing the copy's
        /// collections leaves the source's alone; a null collection stays null.
        /// </summary>
        public DataQueryInfoCacheItem(DataQueryInfoCacheItem source)
        {
            this.DataQuery = new DataQueryInfo(source.DataQuery);
            this.CacheInfo = new DataQueryCacheInfo(source.CacheInfo);
            this.TitleLocalization = source.TitleLocalization?.ToDictionary(t => t.Key, t => t.Value.Select(v => new LocalizationStringValue(v)).ToArray());
            this.RelationColumnsDisplayExpressions = source.RelationColumnsDisplayExpressions?.ToDictionary(t => t.Key, t => t.Value);
            this.LoadedSchemaLcid = source.LoadedSchemaLcid?.ToList();
        }

        public DataQueryInfo DataQuery { get; set; }

        public DataQueryCacheInfo CacheInfo { get; set; }

        public Dictionary<Guid, LocalizationStringValue[]> TitleLocalization { get; set; }

        public Dictionary<Guid, string> RelationColumnsDisplayExpressions { get; set; }

        public List<int> LoadedSchemaLcid { get; set; }
    }
}
