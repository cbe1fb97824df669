/*
 * Base for commands that change a group. It keeps the target group and overrides
 * GetSchemaBuilderSchemaClass to provide a group builder. Subclasses reach that builder, typed,
 * through SchemaBuilderObjectGroup.
 */
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal abstract class GroupCommand : BaseCommand
    {
        private readonly SPSGroup spsGroup;

        public GroupCommand(SchemaManager manager, SchemaBuilder schemaBuilder, SPSGroup spsGroup) : base(manager, schemaBuilder)
        {
            this.spsGroup = spsGroup;
        }

        protected override SchemaBuilderSchemaClass GetSchemaBuilderSchemaClass
        {
            // Creates a new builder on each read, bound to the manager, transaction and schema
            // builder held by the base.
            get { return new SchemaBuilderObjectGroup(_manager, _transaction, _schemaBuilder); }
        }

        public SchemaBuilderObjectGroup SchemaBuilderObjectGroup
        {
            // The cast uses as, so this returns null when the held builder is not a group builder.
            get { return _schemaBuilderSchemaClass as SchemaBuilderObjectGroup; }
        }

        public SPSGroup SPSGroup
        {
            get { return spsGroup; }
        }
    }
}
