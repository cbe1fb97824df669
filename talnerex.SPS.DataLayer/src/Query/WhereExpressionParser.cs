using System;
using talnerex.SPS.DataLayer.Query.TokenParser;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Parses a where condition of the query language into an expression tree, e.g.
    /// "T(SPSCommonClassBase).State = 1 AND Name LIKE 'A%'". Syntax errors raise an
    /// ExpressionParserException.
    /// </summary>
    public class WhereExpressionParser
    {
        /// <summary>
        /// Returns the tree of the condition, or null for an empty condition. Parameters such as
        /// @ID are listed in the AsqlParameter table of the returned expression.
        /// </summary>
        public BaseExpression Parse(string whereExpression)
        {
            var grammar = new ExpressionGrammar(whereExpression);
            if (grammar.AtEnd) return null;

            BaseExpression expression = grammar.ParseExpression();
            grammar.ExpectEnd();
            grammar.MoveParametersTo(expression);
            return expression;
        }

        /// <summary>
        /// Throws when the condition does not parse, does not resolve against the class or is not a
        /// boolean condition.
        /// </summary>
        public static void Validate(Guid classId, string whereExpression)
        {
            BaseExpression expression = new WhereExpressionParser().Parse(whereExpression);
            if (expression == null) return;

            ObjectClass objectClass = SPSDataEngineSchemaReader.ObjectClasses[classId];
            expression = new VisitorAddSchemaInfo(objectClass).AddSchemaInfo(expression);
            if (expression.AttributeType != AttributeType.BoolExpression)
                throw ExpressionParserException.BuildException("WhereNoBoolean");
        }
    }
}
