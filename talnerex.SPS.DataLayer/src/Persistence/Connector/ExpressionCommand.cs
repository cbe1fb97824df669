/*
 * Settable property bags that each describe one table-level statement: the target table with its
 * database and schema, a where expression and a recompile flag. Each kind adds its own parts: a
 * source expression for scalar commands, top clauses, insert target and source columns, and update
 * value pairs with a primary key name. Nothing is validated here; arrays and lists stay null and
 * top clauses stay zero until set.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Query;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class ExpressionCommand
    {
        public string TableName { get; set; }
        public string TableDatabase { get; set; }
        public string TableDatabaseSchema { get; set; }
        public BaseExpression WhereExpression { get; set; }
        public bool ForceRecompile { get; set; }
    }

    internal class ScalarExpressionCommand : ExpressionCommand
    {
        public BaseExpression SourceExpression { get; set; }
    }

    internal class DeleteExpressionCommand : ExpressionCommand
    {
        public int TopClause { get; set; }
    }

    internal class InsertExpressionCommand : ExpressionCommand
    {
        public int TopClause { get; set; }
        public string[] TargetColumns { get; set; }
        public bool SourceDistinct { get; set; }
        public BaseExpression[] SourceColumns { get; set; }
        public string[] SourceAliasTable { get; set; }
    }

    internal class UpdateExpressionCommand : ExpressionCommand
    {
        public int TopClause { get; set; }
        public string PrimaryKey { get; set; }
        public List<ValueTuple<string, BaseExpression>> Values { get; set; }
    }
}
