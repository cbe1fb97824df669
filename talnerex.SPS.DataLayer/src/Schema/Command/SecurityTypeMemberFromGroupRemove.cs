/*
 * Removes one type from a security type group. The type is fixed at construction. On execution, it
 * goes to the security-type-group builder together with the group object itself, not a stored
 * schema object.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class SecurityTypeMemberFromGroupRemove : SecurityGroupCommand
    {
        private readonly SPSType _member;

        public SecurityTypeMemberFromGroupRemove(SchemaManager manager, SchemaBuilder schemaBuilder, SPSSecurityTypeGroup spsSecurityTypeGroup, SPSType member)
            : base(manager, schemaBuilder, spsSecurityTypeGroup)
        {
            _member = member;
        }

        protected override void InternalExecute()
        {
            SchemaBuilderSecurityTypeGroup.RemoveMemberFromSPSSecurityTypeGroup(_member, SPSSecurityTypeGroup);
        }
    }
}
