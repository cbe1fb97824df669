/*
 * Pickup reference whose expression text is either set directly or derived on demand from a
 * workflow Argument. The derivation serializes the argument's expression through its XAML
 * ValueSerializer. ToString returns the same text.
 */
using System.Activities;
using System.Activities.Expressions;
using System.Windows.Markup;

namespace Valnonex.Workflows.Activities.Common.Data
{
    public class ExpressionPickupReference : PickupReference
    {
        private string _expression;

        public string Expression
        {
            get
            {
                // Derivation runs only while the stored text is blank. The result is cached in
                // _expression, so once text is stored, later changes to Argument are not
                // reflected.
                if (string.IsNullOrWhiteSpace(_expression) && Argument != null && Argument.Expression != null)
                {
                    var argumentType = Argument.Expression.GetType();
                    ValueSerializer argumentSerializer = ValueSerializer.GetSerializerFor(argumentType);
                    if (argumentSerializer != null)
                    {
                        // A null serializer or a null string leaves the field unchanged, so the
                        // getter can still return null or blank.
                        var rawParam = argumentSerializer.ConvertToString(Argument.Expression, null);
                        if (rawParam != null)
                        {
                            // Brackets are stripped from the serialized form, e.g. "[total]"
                            // becomes "total".
                            var finalParam = rawParam.Replace("[", string.Empty).Replace("]", string.Empty);
                            // Literal expressions are wrapped in double quotes, so a literal
                            // serialized as abc yields "abc".
                            if (argumentType.GetGenericTypeDefinition() == typeof(Literal<>))
                            {
                                finalParam = string.Format("\"{0}\"", finalParam);
                            }
                            _expression = finalParam;
                        }
                    }
                }
                return _expression;
            }
            set
            {
                _expression = value;
            }
        }

        public Argument Argument
        {
            get;
            set;
        }

		public string ArgumentKey
		{
			get;
			set;
		}

		public override string ToString()
		{
			return Expression;
		}
	}
}
