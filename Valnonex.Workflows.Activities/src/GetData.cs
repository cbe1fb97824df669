/*
 * Runs a configured query against a data definition and hands the results back to the workflow one
 * row per execution. Execute caches a GetDataResultset in the workflow context extension's Data
 * dictionary, keyed by this activity's implementation-variable Guid, so later runs advance through
 * the same rows instead of re-querying. GetResultDataTable builds the select list from the Outputs
 * keys, and SetContextVariables maps each row back to those outputs by the same positional Column
 * aliases. CacheMetadata must run before Execute, because it creates the variable that supplies
 * the cache key.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Performs a database query and initializes output arguments
    /// </summary>
    [System.ComponentModel.DisplayName("Get Data")]
    public sealed class GetData : ObjectReferenceActivity
    {
        /// <summary>
        /// Schema name of an object.
        /// </summary>
        [System.ComponentModel.Category("Properties")]
        [System.ComponentModel.DisplayName("Data Definition")]
        [RequiredArgument]
        public string SchemaObjectName { get; set; }

        /// <summary>
        /// Indicates whether to reload query results.
        /// </summary>
        [System.ComponentModel.Category("Properties")]
        [System.ComponentModel.DisplayName("Reload query")]
        [System.ComponentModel.Description("Specifies whether to reload the cached GetData resultset. Set property to 'False' in case of iterative reading of the mutiple records result.")]
        public InArgument<bool> ReloadQuery { get; set; }

        /// <summary>
        /// Where expression.
        /// </summary>
        [System.ComponentModel.Category("Properties")]
        [System.ComponentModel.DisplayName("Where Expression")]
        public ObjectExpression WhereExpression { get; set; }

        /// <summary>
        /// Indicates whether the query has returned any results
        /// </summary>
        [System.ComponentModel.Category("Output")]
        [System.ComponentModel.DisplayName("Data is set")]
        public OutArgument<bool> HasResult { get; set; }

        /// <summary>
        /// Indicates whether more than one result is available
        /// </summary>
        [System.ComponentModel.Category("Output")]
        [System.ComponentModel.DisplayName("Next row exists")]
        public OutArgument<bool> NextRowExists { get; set; }

        /// <summary>
        /// Rows Number Found.
        /// </summary>
        [System.ComponentModel.Category("Output")]
        [System.ComponentModel.DisplayName("Rows number")]
        public OutArgument<int> ResultsCount { get; set; }

        /// <summary>
        /// Internal activity execution instance identifier
        /// </summary>
        private Variable<Guid> ActivityIdentifier { get; set; }

        /// <summary>
        /// Collects placeholder data objects and object property assignments.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public IList<ObjectAttributeReference> ObjectAttributeReferences { get; set; }

        /// <summary>
        /// Keyed by the query expression to select; each value is the output argument that receives
        /// that column.
        /// </summary>
        private IDictionary<string, OutArgument> _outputs;
        [System.ComponentModel.DisplayName("Configuration")]
        [System.ComponentModel.Browsable(false)]
        public IDictionary<string, OutArgument> Outputs
        {
            // Created lazily on first access, so designers and serializers can add entries without
            // a setter.
            get { return _outputs ?? (_outputs = new Dictionary<string, OutArgument>()); }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public GetData()
            : base()
        {
            // Start with an empty reference list, an empty schema name and a named empty filter,
            // so a freshly dropped activity is never null-initialised.
            ObjectAttributeReferences = new List<ObjectAttributeReference>();
            DisplayName = "Get Data";
            SchemaObjectName = string.Empty;
            WhereExpression = new ObjectExpression("WhereExpression");
        }

        /// <summary>
        /// Generates the sql query and performs it.
        /// Fill the output arguments and the script variables
        /// with initial values.
        /// </summary>
        /// <param name="context">
        /// Currrent workflow execution context.
        /// </param>
        protected override void Execute(NativeActivityContext context)
        {
            GetDataResultset dataRows = null;

            // Holds the per-workflow Data dictionary that keeps the resultset alive between
            // executions of this activity.
            var executionScope = context.GetExtension<IWorkflowContextExtention>();
            var rowIndex = 0;

            // The variable's default Guid is fixed when metadata is cached, so every execution of
            // this activity reads the same key.
            var activityIdentifier = ActivityIdentifier.Get(context).ToString();

            // prevents re-execute the query for the same activity
            if (executionScope.Data.ContainsKey(activityIdentifier))
            {
                // Reload drops the cached resultset so that a fresh query is run below.
                if (ReloadQuery.Get(context))
                {
                    executionScope.Data.Remove(activityIdentifier);
                }
                else
                {
                    var resultData = executionScope.Data[activityIdentifier];
                    dataRows = resultData as GetDataResultset;
                    if (dataRows != null)
                    {
                        // Advance to the next row. After the last row was served, DataRows is null
                        // and this index equals the row count, which later reports that no result
                        // remains.
                        dataRows.RowIndex++;
                        rowIndex = dataRows.RowIndex;
                    }
                }
            }

            if (dataRows == null)
            {
                dataRows = GetResultDataTable(context);
                executionScope.Data.Add(activityIdentifier, dataRows);
            }
            // Once exhausted, the count falls back to the index. For 3 rows, the fourth run has
            // index 3 and DataRows null, so ResultsCount is 3 and HasResult is false.
            var resultsCount = dataRows.DataRows != null ? dataRows.DataRows.Length : rowIndex;
            ResultsCount.Set(context, resultsCount);
            var hasResults = resultsCount > rowIndex;
            // An empty or null query result lands in the else branch at once, so nothing stays
            // cached.
            if (hasResults && dataRows.DataRows != null)
            {
                SetContextVariables(dataRows.DataRows[rowIndex], context);
                if (resultsCount == rowIndex + 1)// we are at the last row, consumed
                {
                    // Marks the resultset as consumed while leaving it cached, so the next run
                    // reports no data instead of re-querying.
                    dataRows.DataRows = null;// enforcing as completed
                }
            }
            else
            {
                // we are going to remove data results and reexecute the query for next row,
                // so the data table should not block garbage collection
                executionScope.Data.Remove(activityIdentifier);
            }
            HasResult.Set(context, hasResults);
            // For 3 rows, the indices 0 and 1 report true and the index 2 reports false.
            NextRowExists.Set(context, resultsCount > rowIndex + 1);
        }

        private void SetContextVariables(WorkflowArgument[] row, NativeActivityContext context)
        {
            var columnIndex = 0;
            // Relies on enumerating _outputs in the same order as GetResultDataTable did, because
            // columns are matched only by their position alias.
            foreach (var argumentName in _outputs.Keys)
            {
                var param = _outputs[argumentName];
                if (param == null)
                {
                    // A null output still uses up a column alias in the query, so the index is
                    // advanced here as well.
                    columnIndex++;
                    continue;
                }

                // First throws if the row has no column with the expected alias, for example when
                // the outputs changed after the resultset was cached.
                var value =
                    PrepareValue(
                        row.First(item => item.Name.Equals(string.Format("Column{0}", columnIndex), StringComparison.InvariantCultureIgnoreCase))
                            .Value, param.ArgumentType);
                param.Set(context, value);
                columnIndex++;
            }
        }

        private static object PrepareValue(object value, Type type)
        {
            // Database nulls are treated like plain nulls from here on.
            if (Convert.IsDBNull(value))
            {
                value = null;
            }

            if (value == null)
            {
                // Value types get their default (0 for int, false for bool), while Nullable types
                // yield null through Activator.
                return type.IsClass ? null : Activator.CreateInstance(type);
            }

            if (type == typeof(bool))
            {
                if (value is bool)
                {
                    return (bool)value;
                }

                // Integer columns map to booleans by non-zero test, so 2L becomes true; any other
                // source type is rejected.
                if (value is int || value is long)
                {
                    return Convert.ToInt64(value) != 0;
                }

                throw new WorkflowActivityRuntimeException("GetData failed. Cannot convert value '{0}' to boolean type", value);
            }

            // Nullable targets convert to their underlying type, for example a long 5 to int?
            // becomes the int 5.
            return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
        }

        /// <summary>
        /// Performs the database query and returns execution status
        /// </summary>
        private GetDataResultset GetResultDataTable(NativeActivityContext context)
        {
            IExtensionExecutor executor = context.GetExtension<IExtensionExecutor>();
            // Disposed when the query and copying are finished.
            using (executor.CreateContextScope(context))
            {
                StringBuilder outputValues = new StringBuilder();
                int i = 0;
                foreach (string key in _outputs.Keys)
                {
                    if (i > 0)
                    {
                        outputValues.Append(", ");
                    }

                    // For the keys "Name" and "Age" this builds "Name as Column0, Age as Column1",
                    // the aliases SetContextVariables later looks up.
                    outputValues.AppendFormat("{0} as Column{1}", key, i);
                    i++;
                }

                var objectReferenceProcessor = CreateObjectReferenceProcessor(context);

                var dataProvider = executor.Get<Valnonex.Contracts.Platform.Data.IDataReaderProvider>();

                // The where clause is rendered through the object reference processor, so
                // placeholder references resolve against the current context.
                var dataRows = dataProvider.GetDataList(SchemaObjectName, outputValues.ToString(), objectReferenceProcessor.GenerateObjectExpression(WhereExpression));

                WorkflowArgument[][] results = null;
                if (dataRows != null)
                {
                    results = new WorkflowArgument[dataRows.Length][];

                    for (i = 0; i < dataRows.Length; i++)
                    {
                        results[i] = new WorkflowArgument[dataRows[i].Table.Columns.Count];
                        int j = 0;
                        foreach (System.Data.DataColumn col in dataRows[i].Table.Columns)
                        {
                            // Copies each cell as a name/value pair, so the cached resultset holds
                            // plain values rather than the data rows themselves.
                            results[i][j] = new WorkflowArgument(col.ColumnName, dataRows[i][col]);
                            j++;
                        }
                    }
                }

                // The index starts at 0, which Execute uses for the first row.
                return new GetDataResultset { DataRows = results, RowIndex = 0 };
            }
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
            // A new variable is made each time metadata is cached, and its constant default Guid
            // becomes the cache key for this activity.
            ActivityIdentifier = new Variable<Guid>("ActivityIdentifier", Guid.NewGuid());
            // As an implementation variable it is private to this activity and cannot be bound
            // from outside.
            metadata.AddImplementationVariable(ActivityIdentifier);
        }
    }
}
