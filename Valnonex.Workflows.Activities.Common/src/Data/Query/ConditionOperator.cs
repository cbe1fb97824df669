/*
 * Two operators, And and Or, for combining query conditions.
 */
namespace Valnonex.Workflows.Activities.Common.Data.Query
{
    public enum ConditionOperator
    {
        And,
        Or
    }
}
