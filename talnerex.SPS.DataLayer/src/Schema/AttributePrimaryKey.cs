/*
 * Every key variant is odd (1, 3, 5), so bit 0x01 is set for each of them and clear for
 * NotPrimaryKey.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum AttributePrimaryKey
  {
    NotPrimaryKey = 0,
    PrimaryKey = 1,
    PrimaryKeyNotClustered = 3,
    PrimaryKeyNoDefault = 5,
  }
}
