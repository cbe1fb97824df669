/*
 * Insert counterpart of the query-based commands: it holds a where expression and the security
 * settings passed to its base, and dispatches itself to the visitor's matching overload.
 */
using System;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class DataCommandQueryInsert : DataCommandQuery
    {
        internal DataCommandQueryInsert(BaseExpression whereExpression, PrePostSecurity checkSecurity, AttributeSecurity attributeSecurity,
            ObjectClass baseClass, Guid typeId)
            : base(whereExpression, checkSecurity, attributeSecurity, baseClass, typeId)
        {
        }

        public override void AcceptVisitor(DataCommandVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
