/*
 * Query reference built from a base-object expression string and a where expression; ToString
 * prints "Dynamic: " plus that base expression.
 */
namespace Valnonex.Workflows.Activities.Common.Data
{
    public class DynamicObjectReference : QueryObjectReference
    {
        public string BaseObjectExpression { get; set; }
        public ObjectExpression WhereExpression { get; set; }

        public override string ToString() => string.Format("Dynamic: {0}", BaseObjectExpression);
    }
}
