/*
 * Serializable ordered list of conditions; its order is kept in the generated where text.
 */
using System;
using System.Collections.ObjectModel;


namespace Valnonex.Workflows.Activities.Common.Data.Query
{
    [Serializable]
    public class QueryConditionCollection : Collection<QueryCondition>
    {
    }
}
