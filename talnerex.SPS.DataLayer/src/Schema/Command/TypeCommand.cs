/*
 * Base for commands that change a type. It keeps the target type and provides a type builder by
 * overriding GetSchemaBuilderSchemaClass. Subclasses use that builder through ObjectTypeBuilder.
 */
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal abstract class TypeCommand : BaseCommand
    {
        private readonly SPSType _spsTypeToChange;

        protected TypeCommand(SchemaManager manager, SchemaBuilder schemaBuilder, SPSType spsTypeToChange) : base(manager, schemaBuilder)
        {
            _spsTypeToChange = spsTypeToChange;
        }

        protected override SchemaBuilderSchemaClass GetSchemaBuilderSchemaClass
        {
            // Creates a new builder on each read from the manager, transaction and schema builder
            // held by the base.
            get { return new SchemaBuilderObjectType(_manager, _transaction, _schemaBuilder); }
        }

        public SchemaBuilderObjectType ObjectTypeBuilder
        {
            // Yields null when the held builder is not a type builder, since the cast uses as.
            get { return _schemaBuilderSchemaClass as SchemaBuilderObjectType; }
        }

        protected SPSType SpsTypeToChange
        {
            get { return _spsTypeToChange; }
        }

        protected ObjectType TypeToChange
        {
            // Reads SchemaObjectType from the stored type on every access instead of keeping its
            // own copy.
            get { return _spsTypeToChange.SchemaObjectType; }
        }
    }
}
