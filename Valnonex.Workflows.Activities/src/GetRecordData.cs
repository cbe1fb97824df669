/*
 * Base for activities that query one data definition and copy chosen columns of the result into
 * output arguments. Each key of Outputs is a column expression. GetResultDataTable aliases the
 * keys as Column0, Column1 and onward in dictionary enumeration order, then sends the select list,
 * the output types and the generated where expression to IDataReaderProvider.GetDataList. Each
 * returned row becomes an array of WorkflowArgument pairs. ReadData reports HasResult and applies
 * the first row, and SetContextVariables maps ColumnN cells back onto the outputs through
 * PrepareValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Activities;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;
using Valnonex.Contracts.Platform.Data;

namespace Valnonex.Workflows.Activities
{
    public abstract class GetRecordData : ObjectReferenceActivity
    {
        private IDictionary<string, OutArgument> _outputs;

        [Category("Properties")]
        [DisplayName("Data Definition")]
        [RequiredArgument]
        public string SchemaObjectName { get; set; }

        [Category("Properties")]
        [DisplayName("Where Expression")]
        public ObjectExpression WhereExpression { get; set; }

        [Category("Output")]
        [DisplayName("Has Result")]
        public OutArgument<bool> HasResult { get; set; }

        [Browsable(false)]
        public IList<ObjectAttributeReference> ObjectAttributeReferences { get; set; }


        [DisplayName("Configuration")]
        [Browsable(false)]
        public IDictionary<string, OutArgument> Outputs
        {
            // Built on first read; with no setter, entries are added to the dictionary this
            // returns.
            get
            {
                if (_outputs == null)
                {
                    _outputs = new Dictionary<string, OutArgument>();
                }
                return _outputs;
            }
        }

        protected GetRecordData()
        {
            ObjectAttributeReferences = new List<ObjectAttributeReference>();
            SchemaObjectName = string.Empty;
            WhereExpression = new ObjectExpression("WhereExpression");
        }

        /// <summary>
        /// Returns the rows, or null when the provider returns null; HasResult is false for null
        /// and for empty results, and outputs are set only when a first row exists.
        /// </summary>
        protected WorkflowArgument[][] ReadData(NativeActivityContext context)
        {
            var dataTable = GetResultDataTable(context);

            bool hasResult = dataTable != null && dataTable.Length > 0;

            if (hasResult)
            {
                SetContextVariables(dataTable[0], context);
            }

            HasResult.Set(context, hasResult);
            return dataTable;
        }

        /// <summary>
        /// Walks _outputs in the same enumeration order as GetResultDataTable and reads the cell
        /// named ColumnN, where N counts the non-null outputs met so far; names compare without
        /// case, and First throws when no cell has that name.
        /// </summary>
        protected void SetContextVariables(WorkflowArgument[] row, NativeActivityContext context)
        {
            var i = 0;
            foreach (var name in _outputs.Keys)
            {

                if (_outputs[name] != null)
                {
                    var outArgument = _outputs[name];

                    var cellValue = row.First(item => item.Name.Equals(string.Format("Column{0}", i), StringComparison.InvariantCultureIgnoreCase)).Value;
                    var preparedCellValue = PrepareValue(cellValue, outArgument.ArgumentType);
                    outArgument.Set(context, preparedCellValue);
                    i++;
                }
            }
        }

        /// <summary>
        /// DBNull and null become the type's default: null for classes, otherwise
        /// Activator.CreateInstance, such as 0 for int. Booleans accept bool or a nonzero int or
        /// long (2 gives true, 0 false) and throw otherwise; strings are stripped of XML-invalid
        /// characters; a string is parsed for Guid targets; the rest goes to Convert.ChangeType.
        /// </summary>
        private static object PrepareValue(object value, Type type)
        {
            if (Convert.IsDBNull(value))
            {
                value = null;
            }

            if (value == null)
            {
                return type.IsClass ? null : Activator.CreateInstance(type);
            }

            if (type == typeof(bool))
            {
                if (value is bool)
                {
                    return (bool)value;
                }

                if (value is int || value is long)
                {
                    return Convert.ToInt64(value) != 0;
                }

                throw new WorkflowActivityRuntimeException("GetData failed. Cannot convert value '{0}' to boolean type", value);
            }

            if (type == typeof(string))
            {
                return CleanInvalidXmlChars(Convert.ToString(value));
            }

            if (value is string && type == typeof(Guid))
            {
                return new Guid((string)value);
            }

            return Convert.ChangeType(value, type);
        }

        protected WorkflowArgument[][] GetResultDataTable(NativeActivityContext context)
        {
            var executor = context.GetExtension<IExtensionExecutor>();
            using (executor.CreateContextScope(context))
            {
                var columnTypes = new Dictionary<string, Type>();
                var expression = new StringBuilder();
                int i = 0;
                foreach (string key in _outputs.Keys)
                {
                    if (i > 0)
                    {
                        expression.Append(", ");
                    }
                    var columnKey = String.Format("Column{0}", i);

                    expression.AppendFormat("{0} as {1}", key, columnKey); // "ServiceDesk.CI.ConfigurationItem.Name as Column0"

                    // The column type is the T of the OutArgument<T>, for example int for
                    // OutArgument<int>, so the provider can type each aliased column.
                    columnTypes.Add(columnKey, _outputs[key].GetType().GetGenericArguments()[0]);
                    ++i;
                }

                var processor = CreateObjectReferenceProcessor(context);

                var result = executor.Get<IDataReaderProvider>().GetDataList(SchemaObjectName, expression.ToString(), columnTypes, processor.GenerateObjectExpression(WhereExpression));

                WorkflowArgument[][] resultRows = null;

                // Cells are copied into WorkflowArgument pairs named after the result columns,
                // keeping the ColumnN aliases that SetContextVariables looks up.
                if (result != null)
                {
                    resultRows = new WorkflowArgument[result.Length][];

                    for (i = 0; i < result.Length; i++)
                    {
                        resultRows[i] = new WorkflowArgument[result[i].Table.Columns.Count];

                        int j = 0;
                        foreach (DataColumn column in result[i].Table.Columns)
                        {
                            resultRows[i][j] = new WorkflowArgument(column.ColumnName, result[i][column]);
                            j++;
                        }
                    }
                }
                return resultRows;
            }
        }

        /// <summary>
        /// Removes characters XML cannot hold: control characters other than tab, line feed and
        /// carriage return, U+FFFE and U+FFFF, and surrogates not part of a pair; "a", U+0001, "b"
        /// becomes "ab".
        /// </summary>
        private static string CleanInvalidXmlChars(string text)
        {
            string re = @"[^\x09\x0A\x0D\x20-\uFFFD]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]";
            return Regex.Replace(text, re, "");
        }
    }
}
