/*
 * Four cascade modes for database relations, whereas the schema's RelationCascade has only two.
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector
{
  internal enum RelationCascade
  {
    NoCascade,
    UpdateCascade,
    DeleteCacade,
    UpdateDeleteCascade
  }
}
