/*
 * A group member with a member kind, a base class, a settable primary group and secondary groups.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public interface ISPSGroupMember : ISPSBase
  {
    SPSGroupMemberType GroupMemberType { get; }
    SPSBase BaseClass { get; }
    SPSGroup PrimaryGroup { get; set; }
    SPSGroupCollection SecondaryGroups { get; }
  }
}
