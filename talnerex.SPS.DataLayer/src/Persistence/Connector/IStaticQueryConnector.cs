/*
 * Reads and writes a product version string for a given database and database schema.
 */
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
  internal interface IStaticQueryConnector : IConnectorBase
  {
    string GetProductVersion(string databaseSchema, string database);
    void SetProductVersion(string version, string databaseSchema, string database);
  }
}
