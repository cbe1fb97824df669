/*
 * Two SQL-building expression visitors that differ only in how a function operator is rendered.
 * Each one either re-visits a substitute expression or passes the node to its matching
 * function-expression builder, which shares the same parameter collection.
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    internal class BuilderSqlForBaseExpression2017 : BuilderSqlForBaseExpression
    {

        public BuilderSqlForBaseExpression2017(JoinDisposerAliasTable joinDisposerAliasTable, SPSParameterCollection spsParameters) : base(joinDisposerAliasTable, spsParameters)
        {

        }

        public override void Visit(Query.FunctionOperatorExpression expression)
        {
            // A substitute expression replaces the whole node and is visited by this same visitor,
            // so none of the original function's SQL is emitted. Otherwise, the builder receives
            // this visitor as its column expression visitor.
            if (expression.InsteadOfExpression != null) expression.InsteadOfExpression.AcceptVisitor(this);
            else expression.AcceptVisitor(new BuilderSqlForFunctionExpressionType2017(this, SpsParameters));
        }
    }

    internal class BuilderSqlForBaseExpression2016 : BuilderSqlForBaseExpression
    {
        public BuilderSqlForBaseExpression2016(JoinDisposerAliasTable joinDisposerAliasTable, SPSParameterCollection spsParameters) : base(joinDisposerAliasTable, spsParameters)
        {
        }

        public override void Visit(Query.FunctionOperatorExpression expression)
        {
            if (expression.InsteadOfExpression != null) expression.InsteadOfExpression.AcceptVisitor(this);
            else expression.AcceptVisitor(new BuilderSqlForFunctionExpressionType2016(this, SpsParameters));
        }
    }
}
