/*
 * Base for commands that act on the rows a where expression selects, rather than on a DataTable.
 * The same expression serves both as the statement's filter and as the expression used for the
 * security check.
 */
using System;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class DataCommandQuery : DataCommand
    {
        private readonly BaseExpression _whereExpression;

        internal DataCommandQuery(BaseExpression whereExpression, PrePostSecurity checkSecurity, AttributeSecurity attributeSecurity,
            ObjectClass baseClass, Guid typeId)
            : base(checkSecurity, attributeSecurity, baseClass, typeId)
        {
            _whereExpression = whereExpression;
        }

        public override BaseExpression WhereExpression
        {
            get { return _whereExpression; }
        }

        public override BaseExpression SecurityCheckWhereExpression
        {
            get { return _whereExpression; }
        }
    }
}
