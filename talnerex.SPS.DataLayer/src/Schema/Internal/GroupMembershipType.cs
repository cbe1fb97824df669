/*
 * GroupMembershipType has no access modifier, so it is internal to its assembly.
 */
namespace talnerex.SPS.DataLayer.Schema.Internal
{
  enum GroupMembershipType
  {
    Primary,
    Secondary,
    Undefined
  }
}
