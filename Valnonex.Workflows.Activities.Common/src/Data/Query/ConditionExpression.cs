/*
 * Leaf condition holding a raw expression string. AsqlGenerator appends that string verbatim
 * inside its parent group's parentheses.
 */
using System;


namespace Valnonex.Workflows.Activities.Common.Data.Query
{
    [Serializable]
    public class ConditionExpression : QueryCondition
    {
        public string Expression { get; set; }

        public override void AcceptVistor(ConditionVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
