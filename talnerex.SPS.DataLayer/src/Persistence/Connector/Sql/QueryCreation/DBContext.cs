/*
 * Chooses between two states during query creation: Add (0) or NoAdd (1).
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
  internal enum DbContext
  {
    Add,
    NoAdd
  }
}
