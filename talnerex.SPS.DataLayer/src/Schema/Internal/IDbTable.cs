/*
 * Where a table lives: its table name, database schema and database name.
 */
namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public interface IDbTable
  {
    string MainTableName { get; }
    string MainTableDatabaseSchema { get; }
    string MainTableDatabaseName { get; }
  }
}
