/*
 * Adds one type to a security type group. On execution, the type and the group object itself go to
 * the security-type-group builder, in the same way as in the removal command.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class SecurityTypeMemberToGroupAdd : SecurityGroupCommand
    {
        private readonly SPSType newMember;


        public SecurityTypeMemberToGroupAdd(SchemaManager manager, SchemaBuilder schemaBuilder, SPSSecurityTypeGroup spsSecurityTypeGroup, SPSType newMember)
            : base(manager, schemaBuilder, spsSecurityTypeGroup)
        {
            this.newMember = newMember;
        }

        protected override void InternalExecute()
        {
            SchemaBuilderSecurityTypeGroup.AddMemberToSPSSecurityTypeGroup(newMember, SPSSecurityTypeGroup);
        }
    }
}
