/*
 * Abstract base for query columns; AsqlGenerator only turns the ColumnExpression kind into text.
 */
using System;


namespace Valnonex.Workflows.Activities.Common.Data.Query
{
    [Serializable]
    public abstract class QueryColumn
    {
    }
}
