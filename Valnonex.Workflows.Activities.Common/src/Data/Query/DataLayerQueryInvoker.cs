using System.Data;
using System.Reflection;


namespace Valnonex.Workflows.Activities.Common.Data.Query
{
    /// <summary>
    /// Executes a query against Valnonex data layer service.
    /// </summary>
    public class DataLayerQueryInvoker : QueryInvoker
    {
        /// <summary>
        /// The type is resolved by name at load time and is null if the assembly cannot be found.
        /// </summary>
        private static readonly System.Type _dataLayerFragmentRequestBase =
            System.Type.GetType("talnerex.SPS.DataLayer.FragmentRequestBase,talnerex.SPS.DataLayer");

        /// <summary>
        /// Initializes a new instance of the <see cref="DataLayerQueryInvoker"/> class.
        /// </summary>
        /// <param name="query">Query definition</param>
        public DataLayerQueryInvoker(QueryDefinition query) : base(query) {}

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <returns>Query result</returns>
        public override DataRow[] RunQuery()
        {
            // The text must be built before the call, since both values come from the fields that
            // PrepareAsql sets.
            this.PrepareAsql();

            // Too complex to reference DataLayer.dll.
            var methods = _dataLayerFragmentRequestBase.GetMethods();
            // Calls the static SimpleLoad through reflection with id, columns, where; a result
            // that is not a DataTable gives null.
            var dataTable = _dataLayerFragmentRequestBase.InvokeMember("SimpleLoad", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, new object[] { this.Query.BaseSchemaEntry.Id, this.ColumnAsql, this.WhereAsql}) as DataTable;
            if (dataTable != null)
            {
                var resultArray = new DataRow[dataTable.Rows.Count];
                // Copies rows into an array in table order.
                dataTable.Rows.CopyTo(resultArray, 0);

                return resultArray;
            }

            return null;
        }
    }
}
