/*
 * Runs expression-based delete, insert and update commands, plus table maintenance (purge and
 * index rebuild) addressed by table name, database and database schema.
 */
using System.Linq.Expressions;

using talnerex.SPS.DataLayer.Query;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
  internal interface IUpdateQueryConnector : IConnectorBase
  {
    void DeleteWithQuery(DeleteExpressionCommand command);
    void InsertWithQuery(InsertExpressionCommand command);
    void UpdateWithQuery(UpdateExpressionCommand command);
    void Purge(string tableName, string database, string databaseSchema);
    void RebuildIndexes(string tableName, string database, string databaseSchema);
  }
}
