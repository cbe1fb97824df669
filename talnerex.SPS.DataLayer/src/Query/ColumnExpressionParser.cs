using System;
using talnerex.SPS.DataLayer.Query.TokenParser;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Parses a comma separated column list of the query language, e.g.
    /// "ID as Inner, Owner.Name AS OwnerName, COUNT(*) AS Number". Each column may carry an alias
    /// (AS name); without one its text is its name. Syntax errors raise an ExpressionParserException.
    /// </summary>
    public class ColumnExpressionParser
    {
        /// <summary>
        /// Which schema errors the schema resolution of ParseAndAddSchemaInfo passes over.
        /// </summary>
        public IgnoreSchemaError IgnoreSchemaError { get; set; }

        /// <summary>
        /// Returns the columns by name (DataSetColumnName) in the order written; an empty text gives an
        /// empty table.
        /// </summary>
        public ExpressionTable Parse(string columnExpression)
        {
            var result = new ExpressionTable();
            var grammar = new ExpressionGrammar(columnExpression);
            if (grammar.AtEnd) return result;

            do
            {
                int start = grammar.CurrentTokenStart;
                BaseExpression column = grammar.ParseExpression();
                string name = grammar.ParseAlias() ?? grammar.TextFrom(start);
                if (result.Contains(name))
                    throw ExpressionParserException.BuildException("ColumnNameNotUnique", name);
                column.DataSetColumnName = name;
                grammar.MoveParametersTo(column);
                result.Add(column);
            } while (grammar.SkipComma());
            grammar.ExpectEnd();
            return result;
        }

        /// <summary>
        /// Parses the columns and resolves them against the class with the given id.
        /// </summary>
        public ExpressionTable ParseAndAddSchemaInfo(Guid classId, string columnExpression)
        {
            return ParseAndAddSchemaInfo(SPSDataEngineSchemaReader.ObjectClasses[classId], null, columnExpression);
        }

        /// <summary>
        /// Parses the columns and resolves them against the class; parameters, if given, are bound
        /// during the resolution.
        /// </summary>
        public ExpressionTable ParseAndAddSchemaInfo(ObjectClass objectClass, AsqlParameterCollection parameters, string columnExpression)
        {
            ExpressionTable result = Parse(columnExpression);
            var visitor = new VisitorAddSchemaInfo(objectClass) { IgnoreSchemaError = IgnoreSchemaError };
            if (parameters != null) visitor.SetParameters(parameters);
            for (int i = 0; i < result.Count; i++)
            {
                result[i] = visitor.AddSchemaInfo(result[i]);
            }
            return result;
        }
    }
}
