/*
 * Query column given as a raw expression string, which AsqlGenerator joins into the column list.
 */
using System;


namespace Valnonex.Workflows.Activities.Common.Data.Query
{
    [Serializable]
    public class ColumnExpression : QueryColumn
    {
        public string Expression { get; set; }
    }
}
