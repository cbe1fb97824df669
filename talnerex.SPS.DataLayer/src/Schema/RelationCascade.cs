/*
 * Two cascade modes; DeleteCacade is 1 here but 2 in the four-valued connector enum.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum RelationCascade
  {
    NoCascade,
    DeleteCacade
  }
}
