/*
 * Parses a where condition once, checks that it uses only the given columns and permitted
 * constructs, and evaluates it for each source passed in. The constructor copies the schema into a
 * case-insensitive dictionary, parses the text and runs VisitorOneTableConditionCheck, which
 * throws on disallowed expressions. ValidateCondition walks the stored tree with a fresh
 * VisitorOneTableValidate on each call.
 */
using System;
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Query.Execution
{
    public class ExpressionValidator 
    {
        private string _asqlCondition;

        private readonly BaseExpression _condition = null;
        private readonly Dictionary<string, (int Index, System.Type Type)> _columnToType = new Dictionary<string, (int Index, System.Type Type)>(StringComparer.InvariantCultureIgnoreCase);

        public ExpressionValidator(string whereCondition, Dictionary<string, (int Index, System.Type Type)> schema)
        {

            // A blank condition leaves _condition null, so every source passes and the schema is
            // never copied.
            if (string.IsNullOrWhiteSpace(whereCondition))
            {
                _condition = null;
                return;
            }
            _columnToType.Clear();
            foreach (var kvp in schema)
            {
                _columnToType.Add(kvp.Key, kvp.Value);
            }
            var parser = new WhereExpressionParser();
            var condition = parser.Parse(whereCondition);
            var visitor = new VisitorOneTableConditionCheck(this._columnToType);
            condition.AcceptVisitor(visitor);
            _condition = condition;
            _asqlCondition = whereCondition;
        }

        public bool ValidateCondition(IQueryExecutionSource source)
        {
            if (_condition == null)
            {
                return true;
            }
            var validator = new VisitorOneTableValidate(_columnToType, source);
            _condition.AcceptVisitor(validator);
            return validator.Result;
        }
    }
}
