/*
 * Walks attribute expressions and checks each schema attribute against the current user's deny
 * rules. A read-denied attribute either throws or marks the walk as restricted, and the collected
 * SecurityExpression carries literal flags for read and write denial. IsRestricted and
 * SecurityExpression persist across visits, so a caller reusing one instance must reset them
 * between expressions.
 */
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;

namespace talnerex.SPS.DataLayer.Security
{
    internal class VisitorSecurityExpression : VisitorOnlyAttribute
    {
        private readonly AttributeSecurityDenyRules _attributeSecurityDenyRules;

        private readonly bool _throwException;

        private bool _isRestricted;

        private BaseExpression _securityExpression;

        public VisitorSecurityExpression(AttributeSecurityDenyRules attributeSecurityDenyRules, bool throwException)
        {
            this._attributeSecurityDenyRules = attributeSecurityDenyRules;
            this._throwException = throwException;

            this._isRestricted = false;
        }

        public override BaseExpression Visit(AttributeExpression expression)
        {
            // Once a read denial has been found the rest of the walk is skipped, so a later write
            // denial is not added.
            if (expression.NoSchemaResolve || this._isRestricted || expression.IsAsteriskAttribute)
                return expression; // Spalte wird nicht im Schema aufgeloest

            // Class expressions carry no attribute of their own, so only their child is checked.
            if (expression.IsClassExpression)
            {
                expression.ChildExpression.AcceptVisitor(this);
            }
            else
            {
                if (expression.ObjectAttribute == null)
                {
                    throw new SPSSecurityException(typeof (VisitorSecurityExpression), "MissingSchemaInfoAttribute");
                }

                // A read denial replaces any earlier SecurityExpression with the literal 4.
                if (this._attributeSecurityDenyRules.DenyRead.ContainsKey(expression.ObjectAttributeID))
                {
                    // Man darf diese Ressource eigent. gar nicht sehen/verwenden
                    if (this._throwException)
                    {
                        throw new SPSSecurityException(typeof(VisitorSecurityExpression), "WhereOfSecuredAttribute", expression.ObjectAttribute.Name, expression.ObjectAttribute.BelongsToSchemaObjectClass.Name);
                    }
                    else
                    {
                        this._isRestricted = true;
                        this._securityExpression = new LiteralExpression(4, AttributeType.IntType); // Security-Except-Value
                    }
                }

                // A write denial is OR-combined with whatever exists; a write-only denial gives
                // the literal 8, and both denials give 4 combined with 8, typed as int.
                if (this._attributeSecurityDenyRules.DenyWrite.ContainsKey(expression.ObjectAttributeID))
                {
                    // Man darf diese nicht aendern
                    this._securityExpression = BaseExpression.OrBinaryCombineExpressions(this._securityExpression, new LiteralExpression(8, AttributeType.IntType));  // Security-ReadOnly-Value
                    this._securityExpression.AttributeType = AttributeType.IntType;
                }

                // Descends into the child after checking this attribute, so each attribute in a
                // chain is checked in turn.
                if (expression.ChildExpression != null)
                {
                    expression.ChildExpression.AcceptVisitor(this);
                }
            }

            return expression;
        }

        public bool IsRestricted
        {
            get => _isRestricted;
            set => _isRestricted = value;
        }

        public BaseExpression SecurityExpression
        {
            get => _securityExpression;
            set => _securityExpression = value;
        }
    }
}
