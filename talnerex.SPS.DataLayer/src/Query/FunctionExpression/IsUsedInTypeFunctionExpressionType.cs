/*
 * Supports ISUSEDINTYPE(attribute), a boolean test that names a bare attribute and stands in for a
 * generated condition. CheckAndAddAttributeType only validates the argument and marks it so the
 * schema does not resolve it. ForClass and ForType must then be set from outside before
 * InsteadOfExpression yields anything. CalculateExpression builds the substitute: a TypeID
 * comparison for custom common and simple custom classes, otherwise a not-null test on a column of
 * the class.
 */
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

public class IsUsedInTypeFunctionExpressionType : FunctionExpressionType {
    #region private Members

    private IDataDefinition _forClass;
    private IConfigurationItem _forType;

    #endregion

    internal IsUsedInTypeFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression) {
        functionOperatorExpression.AttributeType = AttributeType.Null;
        if (functionOperatorExpression.Parameter.Count != 1)
            throw ExpressionParserException.BuildException("IsUsedInTypeOpParaError");

        AttributeExpression argument = functionOperatorExpression.Parameter[0] as AttributeExpression;
        // The argument must be a plain attribute, with no child path and an empty
        // DataSetColumnName.
        if (argument == null || argument.ChildExpression != null || argument.DataSetColumnName.Length != 0)
            throw ExpressionParserException.BuildException("IsUsedInTypeOpParaError");
        // Set only after validation passes, so a rejected argument keeps its previous flag.
        argument.NoSchemaResolve = true;

        functionOperatorExpression.AttributeType = AttributeType.BoolExpression;
    }

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        string result = "ISUSEDINTYPE(";
        result += functionOperatorExpression.CalculatedQueryParameterList();
        result += ")";
        return result;
    }

    internal override BracketFunctionType BracketFunctionType => BracketFunctionType.IsUsedInType;
    internal override OperatorType OperatorType => OperatorType.BracketFunktion;

    internal static BaseExpression CalculateExpression(IDataDefinition forClass, IConfigurationItem forType) {
        // For these class kinds the substitute compares the class's TypeID attribute with
        // forType.ID, given as a Guid literal.
        if (forClass.ClassType is ObjectClassType.CustomCommonClass or ObjectClassType.SimpleCustomCommonClass or ObjectClassType.SimpleCustomTypeClass) {
            var insteadOfExpression = new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.Equal) {
                LeftExpression = AttributeExpression.BuildFromSchemaObjectAttribute(forClass.AttributeTable["TypeID"]),
                RightExpression = new LiteralExpression(forType.ID, AttributeType.GuidType)
            };
            return insteadOfExpression;
        } else {
            // Other classes get IS NOT NULL on the attribute whose name
            // forType.GetUsedInTypeColumnName returns for the class.
            var insteadOfExpression = new UnaryOperatorExpression(OperatorType.LogicalIsNull, UnaryOperatorSubType.IsNotNull) {
                Expression = AttributeExpression.BuildFromSchemaObjectAttribute(forClass.AttributeTable[forType.GetUsedInTypeColumnName(forClass)])
            };
            return insteadOfExpression;
        }
    }

    internal override BaseExpression InsteadOfExpression {
        get {
            // Null until both ForClass and ForType are assigned; after that each read builds a new
            // substitute tree.
            if (_forType == null || _forClass == null)
                return null;
            return CalculateExpression(_forClass, _forType);
        }
    }

    internal IDataDefinition ForClass {
        get => _forClass;
        set => _forClass = value;
    }

    internal IConfigurationItem ForType {
        get => _forType;
        set => _forType = value;
    }

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) {
        visitor.Visit(this);
        // The substitute is visited with the base visitor after this node, and only when a base
        // visitor exists.
        if (InsteadOfExpression != null && visitor.BaseVisitor != null)
            InsteadOfExpression.AcceptVisitor(visitor.BaseVisitor);
    }
}
