/*
 * Holds rows of WorkflowArgument values plus a RowIndex position, and controls how they are
 * written to and read from serialization data. Reading accepts the rows either as the stored
 * jagged array or as a DataTable that is converted.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using Valnonex.ServiceRepository.Contracts;

namespace Valnonex.Workflows.Activities
{
    [Serializable]
    internal class GetDataResultset : ISerializable
    {
        public GetDataResultset()
        {
            RowIndex = 0;
        }

        public int RowIndex { get; set; }
        
        public WorkflowArgument[][] DataRows { get; set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("RowIndex", RowIndex, typeof(int));
            info.AddValue("DataRows", DataRows, typeof(WorkflowArgument[][]));
        }

        public GetDataResultset(SerializationInfo info, StreamingContext context)
        {
            // Entries are matched by their value type, not by name. A DataTable entry is
            // converted, a jagged array is taken as is, and any int entry becomes RowIndex, with
            // the last one winning.
            var ie = info.GetEnumerator();
            while (ie.MoveNext())
            {
                var entry = ie.Current;
                if (entry.ObjectType == typeof(DataTable))
                {
                    DataRows = DataTableToWorkflowArguments((DataTable)entry.Value);
                }
                else if (entry.ObjectType == typeof(WorkflowArgument[][]))
                {
                    DataRows = (WorkflowArgument[][])entry.Value;
                }
                else if (entry.ObjectType == typeof(int))
                {
                    RowIndex = (int)entry.Value;
                }
            }
        }

        private WorkflowArgument[][] DataTableToWorkflowArguments(DataTable dataTable)
        {
            // Each row becomes one array with one argument per column, named after the column. For
            // example, 2 rows with columns Id and Name give 2 arrays of 2 arguments.
            return (from DataRow dr in dataTable.Rows
                    select (from DataColumn c in dataTable.Columns select new WorkflowArgument(c.ColumnName, dr[c])).ToArray()).ToArray();
        }
    }
}
