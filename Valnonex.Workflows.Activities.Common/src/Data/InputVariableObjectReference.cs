/*
 * Object reference given by a variable name or an expression string, with a multiplicity flag and
 * an argument key. ToString shows "Variable: x" or "Expression: x", or an empty string when
 * Expression is null.
 */
namespace Valnonex.Workflows.Activities.Common.Data
{
    public class InputVariableObjectReference : ObjectReference
    {
        public bool IsExpression { get; set; }
        public string Expression { get; set; }
        public bool IsMultiple { get; set; }
        public string ArgumentKey { get; set; }

        public override string ToString() => this.Expression != null
            ? (this.IsExpression ? "Expression" : "Variable") + ": " + this.Expression
            : string.Empty;
    }
}
