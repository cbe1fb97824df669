/*
 * Member kind returned by ISPSGroupMember.GroupMemberType: Class, Type or Unknown.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum SPSGroupMemberType
  {
    Class,
    Type,
    Unknown
  }
}
