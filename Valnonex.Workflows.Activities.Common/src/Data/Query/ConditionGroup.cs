/*
 * Condition node that joins its child conditions with one operator, And unless it is changed.
 * Conditions is created on first read, so it is never null.
 */
using System;


namespace Valnonex.Workflows.Activities.Common.Data.Query
{
    [Serializable]
    public class ConditionGroup : QueryCondition
    {
        private QueryConditionCollection _conditions;

        public ConditionGroup()
        {
            this.Operator = ConditionOperator.And;
        }

        public ConditionOperator Operator { get; set; }

        public QueryConditionCollection Conditions => this._conditions ?? (this._conditions = new QueryConditionCollection());

        public override void AcceptVistor(ConditionVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
