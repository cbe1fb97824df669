/*
 * Removes a member from a group under a given membership type. The group builder gets only the
 * member's ID along with the group's stored schema object, so the member object is used for
 * nothing beyond its ID.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class MemberFromGroupRemove : GroupCommand
    {
        private readonly ISPSGroupMember member;
        private readonly GroupMembershipType groupMembershipType;

        public MemberFromGroupRemove(SchemaManager manager, SchemaBuilder schemaBuilder, SPSGroup spsGroup, ISPSGroupMember member, GroupMembershipType groupMembershipType)
            : base(manager, schemaBuilder, spsGroup)
        {
            this.member = member;
            this.groupMembershipType = groupMembershipType;
        }

        protected override void InternalExecute()
        {
            SchemaBuilderObjectGroup.RemoveMemberFromGroup(member.ID, SPSGroup.SchemaObjectGroup, groupMembershipType);
        }
    }
}
