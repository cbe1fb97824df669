using System.Data;

using Valnonex.Contracts.Platform.Data;
using Valnonex.Services.Client;


namespace Valnonex.Workflows.Activities.Common.Data.Query
{
    /// <summary>
    /// Executes a query against Valnonex data service.
    /// </summary>
    public class DataServiceQueryInvoker : QueryInvoker
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataServiceQueryInvoker"/> class.
        /// </summary>
        /// <param name="query">Query definition</param>
        public DataServiceQueryInvoker(QueryDefinition query) : base(query) {}

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <returns>Query result</returns>
        public override DataRow[] RunQuery()
        {
            // Refreshes the column and where text from the current query definition.
            this.PrepareAsql();

            // Arguments go in the order name, where, columns, which differs from the data-layer
            // call.
            var jsonRows = GenericServiceFactory.ExecuteRest<IObjectService, JsonDataRow[]>(o => o.GetFragmentList(this.Query.BaseSchemaEntry.Name, this.WhereAsql, this.ColumnAsql, 0, 0, ""));

            // Throws if the service returns null rows.
            var dataRows = new DataRow[jsonRows.Length];
            for (int i = 0; i < dataRows.Length; i++)
                dataRows[i] = jsonRows[i].Row;

            return dataRows;
        }
    }
}
