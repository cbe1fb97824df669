/*
 * Evaluates IN and NOT IN lists, where values[0] is the tested value and values[1] onward are the
 * list entries. Each entry is compared through CastValueMatrix.Equal using a summary type derived
 * from the expression and its first parameter.
 */
using talnerex.SPS.DataLayer.Query.FunctionExpression;

namespace talnerex.SPS.DataLayer.Query.Execution
{
    internal class InExpressionValidator
    {
        internal static object ValidateIn(FunctionOperatorExpression expression, object[] values)
        {
            AttributeType mType = InFunctionExpressionType.GetSummaryType(expression, expression.Parameter[0].AttributeType);
            for (int i = 1; i < values.Length; i++)
            {
                // Only a boolean true counts as a match. A list with no entries therefore returns
                // false here and true from ValidateNotIn. Parameter i supplies the type of
                // values[i].
                if(CastValueMatrix.Equal(values[0], values[i], mType, expression.Parameter[i].AttributeType) is bool booleanResult && booleanResult)
                {
                    return true;
                }
            }
            return false;
        }

        internal static object ValidateNotIn(FunctionOperatorExpression expression, object[] values)
        {
            AttributeType mType = InFunctionExpressionType.GetSummaryType(expression, expression.Parameter[0].AttributeType);
            for (int i = 1; i < values.Length; i++)
            {
                if (CastValueMatrix.Equal(values[0], values[i], mType, expression.Parameter[i].AttributeType) is bool booleanResult && booleanResult)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
