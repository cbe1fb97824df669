/*
 * Splits a select into a builder and a connector. The builder turns expression queries and
 * security prechecks into SQL, SPS parameters and table mappings, and the connector's Fill takes
 * that builder together with a materializer.
 */
using System.Collections.Generic;
using System.Data.Common;

using talnerex.SPS.DataLayer.Persistence.Connector.Sql;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
  internal interface ISelectQueryBuilder
  {
    void AddSecurityPrecheck(Schema.Internal.ObjectType forType, Query.BaseExpression whereCondition);
    /// <summary>
    /// Returns an int, and GetQuerySql reads SQL by such a number, while GetSql takes no number at
    /// all.
    /// </summary>
    int ProcessExpressionQuery(ExpressionQuery expressionQuery, CreateSqlQueryParameters createParameter);
    string GetQuerySql(int queryNumber);
    SPSParameterCollection SpsParameters { get; }
    string GetSql();
    List<DataTableMapping> GetTableMappings();
    IEnumerable<DataCommandQuery> SecurityPrecheckList { get; }
  }

  internal interface ISelectConnector : IConnectorBase
  {
    RequestType RequestType { set; }
    void Fill(ISelectQueryBuilder selectQueryBuilder, IMaterializer materializer);
  }
}
