/*
 * Base for commands that change a security type group. It keeps the target group, which can be
 * read publicly through SPSSecurityTypeGroup. It also provides a security-type-group builder by
 * overriding GetSchemaBuilderSchemaClass.
 */
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal abstract class SecurityGroupCommand : BaseCommand
    {
        private readonly SPSSecurityTypeGroup _spsSecurityTypeGroup;

        public SecurityGroupCommand(SchemaManager manager, SchemaBuilder schemaBuilder, SPSSecurityTypeGroup spsSecurityTypeGroup)
            : base(manager, schemaBuilder)
        {
            _spsSecurityTypeGroup = spsSecurityTypeGroup;
        }

        protected override SchemaBuilderSchemaClass GetSchemaBuilderSchemaClass
        {
            // Each read constructs a fresh builder from the manager, transaction and schema
            // builder held by the base.
            get { return new SchemaBuilderSecurityTypeGroup(_manager, _transaction, _schemaBuilder); }
        }

        public SchemaBuilderSecurityTypeGroup SchemaBuilderSecurityTypeGroup
        {
            // Because the cast uses as, this yields null when the held builder is of another type.
            get { return _schemaBuilderSchemaClass as SchemaBuilderSecurityTypeGroup; }
        }

        public SPSSecurityTypeGroup SPSSecurityTypeGroup
        {
            get { return _spsSecurityTypeGroup; }
        }
    }
}
