using System.Data;


namespace Valnonex.Workflows.Activities.Common.Data.Query
{
    /// <summary>
    /// Executes a query against Valnonex service.
    /// </summary>
    public abstract class QueryInvoker
    {
        protected string ColumnAsql;
        protected string WhereAsql;

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryInvoker"/> class.
        /// </summary>
        /// <param name="query">Query definition</param>
        protected QueryInvoker(QueryDefinition query)
        {
            this.Query = query;
        }

        /// <summary>
        /// Gets the query definition.
        /// </summary>
        public QueryDefinition Query { get; }

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <returns>Query result</returns>
        public abstract DataRow[] RunQuery();

        /// <summary>
        /// Must run before any use of ColumnAsql or WhereAsql; they stay null until it runs.
        /// </summary>
        protected void PrepareAsql()
        {
            var generator = new AsqlGenerator(this.Query);
            this.ColumnAsql = generator.GetColumnAsql();
            this.WhereAsql = generator.GetWhereAsql();
        }
    }
}
