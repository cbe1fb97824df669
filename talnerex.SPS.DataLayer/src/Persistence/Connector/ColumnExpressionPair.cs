/*
 * Pairs a column name with the expression for its value, immutably, and groups such pairs in a
 * list; the two-argument collection constructor starts the list with exactly one pair, and more
 * can be added through the inherited List methods.
 */
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Query;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class ColumnExpressionPair
    {
        private readonly string _column;
        private readonly BaseExpression _value;

        internal ColumnExpressionPair(string column, BaseExpression value)
        {
            _column = column;
            _value = value;
        }

        public string Column
        {
            get { return _column; }
        }
        public BaseExpression Value
        {
            get { return _value; }
        }
    }

    internal class ColumnExpressionPairCollection : List<ColumnExpressionPair>
    {
        internal ColumnExpressionPairCollection()
        {
        }

        internal ColumnExpressionPairCollection(string column, BaseExpression value)
        {
            Add(new ColumnExpressionPair(column, value));
        }
    }
}
