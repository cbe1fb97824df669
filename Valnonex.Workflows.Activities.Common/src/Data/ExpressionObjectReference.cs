/*
 * Reference to an object given by an expression string, with a multiplicity flag and an argument
 * key; ToString shows the expression.
 */
namespace Valnonex.Workflows.Activities.Common.Data
{
    public class ExpressionObjectReference : ObjectReference
    {
        public string Expression
        {
            get;
            set;
        }

        public bool IsMultiple { get; set; }

		public string ArgumentKey
		{
			get;
			set;
		}

		public override string ToString()
		{
		    return string.Format("Expression: {0}", Expression);
        }
    }
}
