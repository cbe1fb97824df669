
/*
 * Validates and renders a simple CASE function. Its first parameter is a compare expression, and
 * the rest are WHEN...THEN branches that may end with one ELSE. CheckAndAddAttributeType rejects
 * compare types that cannot be compared and requires each THEN's left side to have the compare
 * expression's type. It also derives the result type from the branches and throws an
 * ExpressionParserException at the first broken rule. CalculatedQuery writes the compare
 * expression after CASE, then each branch's query text before END.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
    /// <summary>
    /// Simple Expression type for CASE$ functions
    /// </summary>
    public class CaseSimpleFunctionExpressionType : FunctionExpressionType
    {
        internal CaseSimpleFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
        {
        }

        internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
        {
            // By Default the Type of a Function is unknown
            functionOperatorExpression.AttributeType = AttributeType.Null;
            // Two parameters is the minimum: the compare expression plus one branch.
            if (functionOperatorExpression.Parameter.Count < 2)
            {
                throw ExpressionParserException.BuildException("CaseOpWhenExpected");
            }

            BaseExpression compareExpression = functionOperatorExpression.Parameter[0];

            // The compare expression must be a plain comparable value, so boolean, relation-end,
            // unknown, null, blob and text types are all rejected here.
            if (compareExpression.AttributeType == AttributeType.BoolExpression ||
                compareExpression.AttributeType == AttributeType.VirtualRelationEnd ||
                compareExpression.AttributeType == AttributeType.Unknown ||
                compareExpression.AttributeType == AttributeType.Null ||
                compareExpression.AttributeType == AttributeType.BlobType ||
                compareExpression.AttributeType == AttributeType.TextType)
            {
                throw ExpressionParserException.BuildException("CaseOpIllegalCompareExpression");
            }

            // Branches start at index 1 because index 0 holds the compare expression.
            for (int i = 1; i < functionOperatorExpression.Parameter.Count; i++)
            {
                BaseExpression parameter = functionOperatorExpression.Parameter[i];

                // A non-WHEN parameter is accepted only as the last one and only if it is an ELSE;
                // e.g. [c, WHEN, ELSE] passes, while [c, ELSE, WHEN] throws CaseOpWhenExpected at
                // index 1.
                if (parameter.OperatorType != OperatorType.When)
                {
                    if (i != functionOperatorExpression.Parameter.Count - 1)
                    {
                        throw ExpressionParserException.BuildException("CaseOpWhenExpected");
                    }

                    if (parameter.OperatorType != OperatorType.Else)
                    {
                        throw ExpressionParserException.BuildException("CaseOpWhenOrElseExpected");
                    }

                    // A count of 2 here means the ELSE is the only branch, with no WHEN before it.
                    if (functionOperatorExpression.Parameter.Count == 2)
                    {
                        throw ExpressionParserException.BuildException("CaseOpOneWhen");
                    }
                }
                else
                {
                    UnaryOperatorExpression unaryWhenExpression = (UnaryOperatorExpression)parameter;
                    if (unaryWhenExpression.Expression.OperatorType != OperatorType.Then)
                    {
                        throw ExpressionParserException.BuildException("CaseOpThenExpected");
                    }

                    BinaryOperatorExpression binaryThenExpression = (BinaryOperatorExpression)unaryWhenExpression.Expression;
                    // Unlike the searched form, the THEN's left side is a value matched against
                    // the compare expression, so its type must equal the compare expression's type
                    // exactly rather than being boolean.
                    if (binaryThenExpression.LeftExpression.AttributeType != compareExpression.AttributeType)
                    {
                        throw ExpressionParserException.BuildException("CaseOpThenLeftSideTypeExpected");
                    }
                }

                if (parameter.AttributeType == AttributeType.BoolExpression ||
                    parameter.AttributeType == AttributeType.VirtualRelationEnd ||
                    parameter.AttributeType == AttributeType.Unknown)
                {
                    throw ExpressionParserException.BuildException("CaseOpReturnTypeIllegal");
                }

                // Null-typed branches are skipped, so the first non-Null branch sets the
                // function's type and each later one must match it; if every branch is Null, the
                // function stays Null.
                if (parameter.AttributeType != AttributeType.Null)
                {
                    if (functionOperatorExpression.AttributeType != AttributeType.Null)
                    {
                        if (functionOperatorExpression.AttributeType != parameter.AttributeType)
                        {
                            throw ExpressionParserException.BuildException("CaseOpTypeMissMatch");
                        }
                    }
                    else
                    {
                        functionOperatorExpression.AttributeType = parameter.AttributeType;
                    }
                }
            }
        }

        internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
        {
            string strReturn = " CASE ";
            // The compare expression gets no trailing space, while each branch gets one; e.g.
            // parameters c, w1, e produce " CASE " + c + w1 + " " + e + " " + " END ".
            strReturn += functionOperatorExpression.Parameter[0].CalculatedQuery;
            for (int i = 1; i < functionOperatorExpression.Parameter.Count; i++)
            {
                BaseExpression parameter = functionOperatorExpression.Parameter[i];
                strReturn += parameter.CalculatedQuery + " ";
            }
            strReturn += " END ";
            return strReturn;
        }

        internal override OperatorType OperatorType
        {
            get
            {
                // Marks this function type as the simple CASE form.
                return OperatorType.CaseSimple;
            }
        }

        /// <inheritdoc />
        public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
        {
            // The call resolves to the visitor's overload for CaseSimpleFunctionExpressionType,
            // since this has that static type.
            visitor.Visit(this);
        }
    }
}
