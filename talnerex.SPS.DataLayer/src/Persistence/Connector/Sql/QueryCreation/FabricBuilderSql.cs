using talnerex.SPS.DataLayer.Schema.Internal;

#if DEBUG
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SPS.DataLayer.MsSql.Tests")]
#endif

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    public class FabricBuilderSql
    {
        public static VisitorBuilderSqlForBaseExpression CreateForBaseExpression()
        {
            return CreateForBaseExpression(null, new SPSParameterCollection());
        }

        internal static VisitorBuilderSqlForBaseExpression CreateForBaseExpression(JoinDisposerAliasTable joinDisposerAliasTable, SPSParameterCollection spsParameters = null, int? schemaVersionMinor = null)
        {
            var engine = SPSDataEngine.Instance();
            switch (engine.SqlCompatibilityLevel)
            {
                case SqlCompatibilityLevel.Sql2016:
                    return new VisitorBuilderSqlForBaseExpression2016(joinDisposerAliasTable, spsParameters, schemaVersionMinor);
                case SqlCompatibilityLevel.Sql2017:
                case SqlCompatibilityLevel.Sql2019:
                case SqlCompatibilityLevel.HigherUnknown:
                    return new VisitorBuilderSqlForBaseExpression2017(joinDisposerAliasTable, spsParameters, schemaVersionMinor);
                default:
                    return new VisitorBuilderSqlForBaseExpression(joinDisposerAliasTable, spsParameters, schemaVersionMinor);
            }
        }
    }

}
