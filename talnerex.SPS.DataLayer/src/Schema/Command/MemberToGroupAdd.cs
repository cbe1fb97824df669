/*
 * Adds a member to a group under a given membership type. Removal passes only the ID, but here the
 * whole member object goes to the group builder together with the group's stored schema object.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class MemberToGroupAdd : GroupCommand
    {
        private readonly ISPSGroupMember newMember;
        private readonly GroupMembershipType groupMembershipType;

        public MemberToGroupAdd(SchemaManager manager, SchemaBuilder schemaBuilder, SPSGroup spsGroup, ISPSGroupMember newMember, GroupMembershipType groupMembershipType)
            : base(manager, schemaBuilder, spsGroup)
        {
            this.newMember = newMember;
            this.groupMembershipType = groupMembershipType;
        }

        protected override void InternalExecute()
        {
            SchemaBuilderObjectGroup.AddMemberToGroup(newMember, SPSGroup.SchemaObjectGroup, groupMembershipType);
        }
    }
}
