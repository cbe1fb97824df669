/*
 * Base for commands that act on one SPSBase object: it keeps that object and gives
 * BaseCommand.Execute a SchemaBuilderPublicSchemaClass built on the current transaction, which
 * subclasses reach through the typed property.
 */
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal abstract class SPSBaseCommand : BaseCommand
    {
        private readonly SPSBase spsBase;

        public SPSBaseCommand(SchemaManager manager, SchemaBuilder schemaBuilder, SPSBase spsBase)
            : base(manager, schemaBuilder)
        {
            this.spsBase = spsBase;
        }

        protected SPSBase SPSBase
        {
            get { return spsBase; }
        }

        // Get context wide builder objects (transaction and schema manager)
        protected override SchemaBuilderSchemaClass GetSchemaBuilderSchemaClass
        {
            // Creates a new builder on each read; Execute reads it once, after _transaction is
            // set.
            get { return new SchemaBuilderPublicSchemaClass(_manager, _transaction, _schemaBuilder); }
        }

        public SchemaBuilderPublicSchemaClass SchemaBuilderPublicSchemaClass
        {
            // Null before Execute creates the builder; inside InternalExecute it is that builder.
            get { return _schemaBuilderSchemaClass as SchemaBuilderPublicSchemaClass; }
        }
    }
}
