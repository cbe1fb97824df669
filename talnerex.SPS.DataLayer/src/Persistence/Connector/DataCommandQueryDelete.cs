/*
 * Deletes the rows matched by a where expression and dispatches itself to the visitor's delete
 * overload. IsDeleteProtected returns false for every such command, whatever the expression
 * selects.
 */
using System;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class DataCommandQueryDelete : DataCommandQuery
    {
        internal DataCommandQueryDelete(BaseExpression whereExpression, PrePostSecurity checkSecurity, AttributeSecurity attributeSecurity,
            ObjectClass baseClass, Guid typeId)
            : base(whereExpression, checkSecurity, attributeSecurity, baseClass, typeId)
        {
        }

        public override void AcceptVisitor(DataCommandVisitor visitor)
        {
            visitor.Visit(this);
        }

        internal bool IsDeleteProtected()
        {
            return false;
        }
    }
}
