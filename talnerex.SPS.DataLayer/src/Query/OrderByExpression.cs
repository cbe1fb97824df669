/*
 * Holds an ORDER BY as a list of sort columns plus Start and Count, and renders, compares and
 * copies it for the expression tree. CalculatedQuery renders only the column list. Start and Count
 * take part in HasSameMeaning and Clone but not in that text.
 */
using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// The ORDER BY part of a sub query: sort columns with their direction and an optional page
    /// (Start rows skipped, Count rows returned; Count 0 means no paging).
    /// </summary>
    public class OrderByExpression : BaseExpression
    {
        private readonly List<ColumnOrder> _columns = new List<ColumnOrder>();

        /// <summary>
        /// Returns the list itself, so callers add and remove columns on it directly.
        /// </summary>
        public List<ColumnOrder> Columns => _columns;

        public int Start { get; set; }

        public int Count { get; set; }

        public override BaseExpression AcceptVisitor(BaseExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }

        internal override IDataDefinition BaseObjectClass => null;

        internal override bool IsOperator => false;

        public override OperatorType OperatorType => OperatorType.OrderBy;

        internal override string CalculatedQuery
        {
            // Each column is its rendered expression, a space and its order text. Columns
            // rendering as A and B with orders ASC and DESC give "A ASC, B DESC", and no columns
            // give an empty string.
            get { return string.Join(", ", _columns.Select(c => c.BaseExpression.CalculatedQuery + " " + c.Order)); }
        }

        internal override bool HasSameMeaning(BaseExpression compareExpression)
        {
            var other = compareExpression as OrderByExpression;
            if (other == null || other.Start != Start || other.Count != Count || other._columns.Count != _columns.Count) return false;
            for (int i = 0; i < _columns.Count; i++)
            {
                // Columns are compared by position, and the order text ignores case, so asc
                // matches ASC.
                if (!string.Equals(_columns[i].Order, other._columns[i].Order, System.StringComparison.OrdinalIgnoreCase)
                    || !_columns[i].BaseExpression.HasSameMeaning(other._columns[i].BaseExpression)) return false;
            }
            return true;
        }

        internal override BaseExpression Clone(int stackDepth = 0)
        {
            var clone = new OrderByExpression { Start = Start, Count = Count, SubQueryAliasTable = SubQueryAliasTable };
            foreach (ColumnOrder column in _columns)
            {
                // Column expressions are cloned one stack level deeper, while the order text is
                // reused as it is.
                clone._columns.Add(new ColumnOrder { Order = column.Order, BaseExpression = column.BaseExpression?.Clone(stackDepth + 1) });
            }
            return clone;
        }

        public override BaseExpression ConstructCopy(string parseString, ref int position)
        {
            // Ignores the text and position and returns an empty instance.
            return new OrderByExpression();
        }
    }
}
