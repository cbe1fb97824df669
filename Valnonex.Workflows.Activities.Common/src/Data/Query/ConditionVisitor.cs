/*
 * Visitor with one overload per condition kind; each condition's AcceptVistor calls the matching
 * overload.
 */
namespace Valnonex.Workflows.Activities.Common.Data.Query
{
    public abstract class ConditionVisitor
    {
        public abstract void Visit(ConditionGroup conditionGroup);

        public abstract void Visit(ConditionExpression condition);
    }
}
