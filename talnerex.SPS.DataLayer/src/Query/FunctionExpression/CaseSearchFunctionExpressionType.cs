
/*
 * Validates and renders a searched CASE function, whose parameters are WHEN...THEN branches that
 * may end with one ELSE. CheckAndAddAttributeType checks the shape of each parameter and derives
 * the function's result type from the branch types. It throws an ExpressionParserException at the
 * first rule a parameter breaks. CalculatedQuery then joins the parameters' own query text between
 * CASE and END, and reads nothing but the FunctionOperatorExpression it is given.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
    /// <summary>
    /// Search expression type for CASE$ functions
    /// </summary>
    public class CaseSearchFunctionExpressionType : FunctionExpressionType
    {
        internal CaseSearchFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
        {
        }

        internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
        {
            // By Default the Type of a Function is unknown
            functionOperatorExpression.AttributeType = AttributeType.Null;

            // An empty parameter list has no branch at all, so it is rejected before the loop.
            if (functionOperatorExpression.Parameter.Count < 1)
            {
                throw ExpressionParserException.BuildException("CaseOpWhenExpected");
            }

            for (int i = 0; i < functionOperatorExpression.Parameter.Count; i++)
            {
                BaseExpression parameter = functionOperatorExpression.Parameter[i];

                // A non-WHEN parameter is accepted only if it is last, only if it is an ELSE, and
                // only when a WHEN comes before it; e.g. [WHEN, ELSE] passes, while [ELSE, WHEN]
                // throws CaseOpWhenExpected at index 0.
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

                    if (functionOperatorExpression.Parameter.Count == 1)
                    {
                        throw ExpressionParserException.BuildException("CaseOpOneWhen");
                    }
                }
                else
                {
                    // The casts assume a WHEN parameter is a unary expression wrapping a binary
                    // THEN; in the searched form the THEN's left side is the condition, so it must
                    // be boolean.
                    UnaryOperatorExpression unaryWhenExpression = (UnaryOperatorExpression)parameter;
                    if (unaryWhenExpression.Expression.OperatorType != OperatorType.Then)
                    {
                        throw ExpressionParserException.BuildException("CaseOpThenExpected");
                    }

                    BinaryOperatorExpression binaryThenExpression = (BinaryOperatorExpression)unaryWhenExpression.Expression;
                    if (binaryThenExpression.LeftExpression.AttributeType != AttributeType.BoolExpression)
                    {
                        throw ExpressionParserException.BuildException("CaseOpThenWithboolExpected");
                    }
                }

                // The parameter's own type serves as the branch result type, and this check covers
                // the ELSE as well as each WHEN.
                if (parameter.AttributeType == AttributeType.BoolExpression ||
                    parameter.AttributeType == AttributeType.VirtualRelationEnd ||
                    parameter.AttributeType == AttributeType.Unknown)
                {
                    throw ExpressionParserException.BuildException("CaseOpReturnTypeIllegal");
                }

                // Null-typed branches are skipped, so the first non-Null branch fixes the
                // function's type and each later non-Null branch must match it; e.g. types Null,
                // A, A give A, while A then B throws CaseOpTypeMissMatch, and all-Null branches
                // leave the function Null.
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
            // Parameters are emitted in list order, each followed by a space, giving text of the
            // form " CASE p1 p2  END ".
            foreach (BaseExpression parameter in functionOperatorExpression.Parameter)
            {
                strReturn += parameter.CalculatedQuery + " ";
            }
            strReturn += " END ";
            return strReturn;
        }

        /// <summary>
        /// Marks this function type as the searched CASE form.
        /// </summary>
        internal override OperatorType OperatorType
        {
            get
            {
                return OperatorType.CaseSearch;
            }
        }

        /// <inheritdoc />
        public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
        {
            // The call resolves to the visitor's overload for CaseSearchFunctionExpressionType,
            // since this has that static type.
            visitor.Visit(this);
        }
    }
}
