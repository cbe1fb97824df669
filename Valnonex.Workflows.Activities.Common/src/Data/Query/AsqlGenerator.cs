/*
 * Turns a query definition into ASQL text: a comma-separated column list and a where clause. The
 * where text is built by visiting the condition tree and appending into a single builder that is
 * shared across the calls of one walk.
 */
using System.Linq;
using System.Text;


namespace Valnonex.Workflows.Activities.Common.Data.Query
{
    internal class AsqlGenerator : ConditionVisitor
    {
        private readonly QueryDefinition _query;
        private readonly StringBuilder _whereBuilder;

        public AsqlGenerator(QueryDefinition query)
        {
            this._query = query;
            this._whereBuilder = new StringBuilder();
        }

        public string GetColumnAsql()
        {
            // Only ColumnExpression entries are used: columns "Name" and "Id" give "Name, Id".
            return string.Join(", ", this._query.Columns.OfType<ColumnExpression>().Select(c => c.Expression));
        }

        public string GetWhereAsql()
        {
            // Clearing first stops repeated calls from appending to earlier output.
            this._whereBuilder.Length = 0;
            this._query.Where.AcceptVistor(this);
            return this._whereBuilder.ToString();
        }

        public override void Visit(ConditionGroup conditionGroup)
        {
            var hasPrevious = false;
            foreach (var condition in conditionGroup.Conditions)
            {
                if (hasPrevious)
                {
                    this._whereBuilder.AppendFormat(" {0} ", conditionGroup.Operator);
                }
                else
                {
                    hasPrevious = true;
                }

                // Each child is wrapped in parentheses. An And group holding "A=1" and "B=2" gives
                // "(A=1) And (B=2)". A nested group nests its parentheses, and an empty group adds
                // nothing.
                this._whereBuilder.Append("(");
                condition.AcceptVistor(this);
                this._whereBuilder.Append(")");
            }
        }

        public override void Visit(ConditionExpression condition)
        {
            this._whereBuilder.Append(condition.Expression);
        }
    }
}
