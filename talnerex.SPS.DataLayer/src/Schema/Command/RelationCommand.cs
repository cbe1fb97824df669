/*
 * Base for commands that change a relation. It stores the target relation for subclasses and
 * provides a relation builder through GetSchemaBuilderSchemaClass. Subclasses reach that builder,
 * typed, through SchemaBuilderObjectRelation.
 */
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal abstract class RelationCommand : BaseCommand
    {
        private readonly SPSRelation _spsRelation;

        public RelationCommand(SchemaManager manager, SchemaBuilder schemaBuilder, SPSRelation spsRelation) : base(manager, schemaBuilder)
        {
            _spsRelation = spsRelation;
        }

        protected SPSRelation SPSRelation
        {
            get { return _spsRelation; }
        }
        protected override SchemaBuilderSchemaClass GetSchemaBuilderSchemaClass
        {
            // Creates a new builder on each read, using the manager, transaction and schema
            // builder held by the base.
            get { return new SchemaBuilderObjectRelation(_manager, _transaction, _schemaBuilder); }
        }

        public SchemaBuilderObjectRelation SchemaBuilderObjectRelation
        {
            // Returns null when the held builder is not a relation builder, since the cast uses
            // as.
            get { return _schemaBuilderSchemaClass as SchemaBuilderObjectRelation; }
        }
        
    }
}
