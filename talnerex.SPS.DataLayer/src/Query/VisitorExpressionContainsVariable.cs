using System;

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Finds out whether an expression reads the schema attribute with the given id anywhere in
    /// its tree, paths included.
    /// </summary>
    public class VisitorExpressionContainsVariable : VisitorOnlyAttribute
    {
        private readonly Guid _attributeId;

        public VisitorExpressionContainsVariable(Guid attributeId)
        {
            _attributeId = attributeId;
        }

        public bool FoundAttribute { get; private set; }

        public override BaseExpression Visit(AttributeExpression expression)
        {
            if (expression.ObjectAttribute != null && expression.ObjectAttribute.ID == _attributeId) FoundAttribute = true;
            expression.ChildExpression?.AcceptVisitor(this);
            return expression;
        }

        public override BaseExpression Visit(JoinExpression expression)
        {
            expression.JoinCondition?.AcceptVisitor(this);
            expression.ChildExpression?.AcceptVisitor(this);
            return expression;
        }
    }
}
