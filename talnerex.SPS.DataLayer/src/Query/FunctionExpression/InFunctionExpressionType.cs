/*
 * Validates and renders an IN test: the first parameter is the value being tested and the rest
 * form the list it is searched in. CheckAndAddAttributeType checks the tested value's type and
 * requires each list item to be implicitly castable to it through GetSummaryType. It also records
 * whether the list holds only literals. IsLiteralList, LiteralList and LiteralListID expose that
 * result and keep their defaults until the check has run.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

public class InFunctionExpressionType : FunctionExpressionType {
    #region private Members

    private bool _isLiteralList;
    private LiteralExpression[] _literalList;
    private string _literalListId;

    #endregion

    internal InFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression) {
        functionOperatorExpression.AttributeType = AttributeType.Null;
        if (functionOperatorExpression.Parameter.Count < 2)
            throw ExpressionParserException.BuildException("InOpParaError");

        BaseExpression firstPara = functionOperatorExpression.Parameter[0];
        if (firstPara == null || firstPara.AttributeType is AttributeType.Unknown or AttributeType.Asterisk or AttributeType.BoolExpression or AttributeType.Expression
            or AttributeType.VirtualRelationEnd or AttributeType.BlobType or AttributeType.TextType)
            throw ExpressionParserException.BuildException("InOpLeftParaType");

        AttributeType firstType = firstPara.AttributeType;
        functionOperatorExpression.AttributeType = AttributeType.BoolExpression;

        _isLiteralList = true;

        // Called for its check: it throws InOpLeftRightTypeDifferent when any list item cannot be
        // implicitly cast to the tested value's type.
        GetSummaryType(functionOperatorExpression, firstType);

        for (int i = 1; i < functionOperatorExpression.Parameter.Count; i++) {
            SubQueryFunctionOperatorExpression paraSubQuery = functionOperatorExpression.Parameter[i] as SubQueryFunctionOperatorExpression;
            // Subqueries inside the list have InternalUseTopClause switched off.
            if (paraSubQuery != null)
                paraSubQuery.InternalUseTopClause = false;

            if (_isLiteralList) {
                LiteralExpression literal = functionOperatorExpression.Parameter[i] as LiteralExpression;
                // The && binds before ||. An item keeps the list literal if it is a literal of
                // Guid, Int, String or Date type, or a literal marked as a list parameter.
                // Anything else, such as a subquery, clears the flag for the rest of the loop.
                if (literal == null || literal.AttributeType is not (AttributeType.GuidType or AttributeType.IntType or AttributeType.StringType or AttributeType.DateType)
                    && !literal.IsListParameter)
                    _isLiteralList = false;
            }
        }

        if (_isLiteralList) {
            // Holds the items after the tested value: IN(x, 1, 2, 3) has four parameters and a
            // three-element list.
            _literalList = new LiteralExpression[functionOperatorExpression.Parameter.Count - 1];
            AttributeType firstParaType = functionOperatorExpression.Parameter[1].AttributeType;
            // A single list-typed literal stands for a whole value list, and its value becomes the
            // list ID. A second item alongside it is rejected.
            if (firstParaType == AttributeType.StringTypeList || firstParaType == AttributeType.IntTypeList || firstParaType == AttributeType.DateTypeList ||
                firstParaType == AttributeType.GuidTypeList) {
                if (functionOperatorExpression.Parameter.Count > 2)
                    throw ExpressionParserException.BuildException("InOpParaError");
                _literalListId = ((LiteralExpression) functionOperatorExpression.Parameter[1]).Value.ToString();
            } else
                _literalListId = SequentialGuid.NewSqlGuid().ToString();
            for (int i = 0; i < functionOperatorExpression.Parameter.Count - 1; i++) {
                _literalList[i] = functionOperatorExpression.Parameter[i + 1] as LiteralExpression;
            }
        }
    }

    /// <summary>
    /// Looks up each list item's type against the tested value's type in ImplicitCastMatrix,
    /// indexed [item type, tested type]; an Unknown cell throws. Returns the cast type of the last
    /// item, or Unknown when there are no items.
    /// </summary>
    internal static AttributeType GetSummaryType(FunctionOperatorExpression functionOperatorExpression, AttributeType firstParamType) {
        AttributeType result = AttributeType.Unknown;

        //ignore type of first Parameter as it is no the search list
        for (int i = 1; i < functionOperatorExpression.Parameter.Count; i++) {
            result = CastMatrix.ImplicitCastMatrix[(int) functionOperatorExpression.Parameter[i].AttributeType, (int) firstParamType];
            if (result == AttributeType.Unknown)
                throw ExpressionParserException.BuildException("InOpLeftRightTypeDifferent");
        }
        return result;
    }

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        // first marks the tested value; second marks the opening list item, which needs no comma.
        // Value a with items 1 and 2 gives " a IN (1, 2)", with a leading space.
        bool first = true;
        bool second = false;
        var result = "";
        foreach (BaseExpression baseExpression in functionOperatorExpression.Parameter) {
            if (first) {
                result = result + " " + baseExpression.CalculatedQuery + " IN (";
                first = false;
                second = true;
            } else if (second) {
                result += baseExpression.CalculatedQuery;
                second = false;
            } else {
                result = result + ", " + baseExpression.CalculatedQuery;
            }
        }
        result += ")";
        return result;
    }

    internal override InFunctionType InFunctionType => InFunctionType.In;
    internal override OperatorType OperatorType => OperatorType.In;

    public bool IsLiteralList => _isLiteralList;
    public LiteralExpression[] LiteralList => _literalList;
    public string LiteralListID => _literalListId;

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) => visitor.Visit(this);
}
