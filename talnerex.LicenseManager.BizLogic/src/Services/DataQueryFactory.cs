/*
 * Turns data query results into object ids. FetchDataQueryResult runs a data query under the
 * system security context and maps each row's ID to its Sys-ObjectId value. FilterByType then
 * keeps only the IDs that a data-layer request for the given type finds. The object variant
 * returns those IDs, and the class variant returns the mapped Sys-ObjectId of each one.
 */
using Valnonex.Common;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components;
using talnerex.LicenseManager.BizLogic.Services.DataQuery;
using Valnonex.Pandora.Contracts.DataQuery;
using talnerex.SPS.DataLayer;
using System;
using System.Collections.Generic;
using System.Data;

namespace talnerex.LicenseManager.BizLogic.Services
{
    public class DataQueryFactory: IDataQueryFactory
    {
        private readonly IDataQueryDirectService _queryService; 

        public DataQueryFactory(IDataQueryDirectService dataQueryService)
        {
            _queryService = dataQueryService;
        }
        
        /// <summary>
        /// For example, query rows {A→X, B→Y} with only A found for the type give [A].
        /// </summary>
        public IEnumerable<Guid> FetchDataQueryObjectResult(Guid dataQueryId, Guid dataQueryFilterId, string type, string filterExpression = null)
        {
            var objectResultData = FetchDataQueryResult(dataQueryId, dataQueryFilterId, type, filterExpression);
            

            return FilterByType(type, objectResultData);
        }
        
        /// <summary>
        /// Uses the same query and filter but maps the result back: with rows {A→X, B→Y} and only A
        /// found, it gives [X].
        /// </summary>
        public IEnumerable<Guid> FetchDataQueryClassResult(Guid dataQueryId, Guid dataQueryFilterId, string type, string filterExpression = null)
        {
            var objectResultData = FetchDataQueryResult(dataQueryId, dataQueryFilterId, type, filterExpression);

            return FilterByType(type, objectResultData, false);
        }

        private Dictionary<Guid, Guid> FetchDataQueryResult(Guid dataQueryId, Guid dataQueryFilterId, string type,
            string filterExpression = null)
        {
            // needed for reading data in context
            using (new BizLogicIngestionSecurityContext())
            {
                // Requests just the two columns that are read back below as Item1 and Item2, and
                // adds the caller's optional filter expression to the stored filter.
                var dataResult = _queryService.GetData(new DataQueryRequestInfo
                {
                    DataQueryId = dataQueryId,
                    Filters = new[] { dataQueryFilterId },
                    Columns = new[] { "ID", "Sys-ObjectId" },
                    FilterExpression = filterExpression,
                    PageSize = 0
                });


                var retVal = new Dictionary<Guid, Guid>();
                foreach (var row in dataResult)
                {
                    // Values that fail to parse become Guid.Empty. Add throws on a duplicate key,
                    // so two rows with the same ID, or two unparsable IDs, abort the whole fetch.
                    retVal.Add(ConvertHelper.ParseGuid(row.Item1, Guid.Empty), ConvertHelper.ParseGuid(row.Item2, Guid.Empty));
                }

                return retVal;
            }
        }
        
        private List<Guid> FilterByType(string type, Dictionary<Guid, Guid> targets, bool objData = true)
        {
            var request = new FragmentRequestBase(type, ColumnSelectOption.TableField, "ID as ID");
            // Limits the type's rows to the IDs the query returned. The result order follows the
            // data-layer rows, not the query rows.
            request.Where = DataLayerHelper.BuildInCondition("[ID]", targets.Keys);

            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;
            request.Load();

            var targetIds = new List<Guid>();
            foreach (DataRow row in request.DataSet.Tables[0].Rows)
            {
                targetIds.Add(ConvertHelper.ParseGuid(row["ID"], Guid.Empty));
            }

            if (objData)
            {
                return targetIds;
            }
            
            var classResult = new List<Guid>();
            foreach (var targetId in targetIds)
            {
                // The IDs come from the dictionary keys, so a lookup normally hits. A miss would
                // add Guid.Empty instead of skipping the entry.
                targets.TryGetValue(targetId, out var classId );
            
                classResult.Add(classId);
            }

            return classResult;
        }
    }
}
