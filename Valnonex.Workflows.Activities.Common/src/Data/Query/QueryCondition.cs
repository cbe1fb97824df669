/*
 * Abstract condition node; each subclass calls back the matching ConditionVisitor overload.
 */
using System;


namespace Valnonex.Workflows.Activities.Common.Data.Query
{
    [Serializable]
    public abstract class QueryCondition
    {
        public abstract void AcceptVistor(ConditionVisitor visitor);
    }
}
