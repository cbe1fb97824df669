using System.Collections.Generic;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Prepares a bound expression for reading from the archive: every path reads the archive
    /// schema, and the stored relation columns of the queried class whose other side is archived
    /// are collected, because their values come from the archive relation tables.
    /// </summary>
    public class VisitorArchiveSchema : VisitorOnlyAttribute
    {
        private readonly IDataDefinition _queryClass;

        public VisitorArchiveSchema(IDataDefinition queryClass)
        {
            _queryClass = queryClass;
        }

        public List<AttributeExpression> ArchivingBaseRelationAttributes { get; } = new List<AttributeExpression>();

        public override BaseExpression Visit(AttributeExpression expression)
        {
            expression.UseArchiveSchema = true;
            ObjectAttribute attribute = expression.ObjectAttribute;
            if (attribute != null && !attribute.IsVirtual && attribute.ImplementedRelation != null
                && expression.BaseObjectClass == _queryClass
                && attribute.RelationOtherSide != null && attribute.RelationOtherSide.HasArchiveSchema)
            {
                expression.NeedsArchiveRelationCoalesce = true;
                if (!ArchivingBaseRelationAttributes.Contains(expression)) ArchivingBaseRelationAttributes.Add(expression);
            }
            expression.ChildExpression?.AcceptVisitor(this);
            return expression;
        }

        public override BaseExpression Visit(JoinExpression expression)
        {
            expression.UseArchiveSchema = true;
            expression.JoinCondition?.AcceptVisitor(this);
            expression.ChildExpression?.AcceptVisitor(this);
            return expression;
        }
    }
}
