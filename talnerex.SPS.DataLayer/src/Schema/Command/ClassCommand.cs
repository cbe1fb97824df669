/*
 * Base for commands that change one SPSClass: it keeps the target class and gives
 * BaseCommand.Execute a SchemaBuilderObjectClass built on the current transaction, which
 * subclasses then reach through the typed SchemaBuilderObjectClass property.
 */
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal abstract class ClassCommand : BaseCommand
    {
        private readonly SPSClass _changeSpsClass;

        public ClassCommand(SchemaManager manager, SchemaBuilder schemaBuilder, SPSClass changeSpsClass)
            : base(manager, schemaBuilder)
        {
            _changeSpsClass = changeSpsClass;
        }

        // Get class wide objects
        public SPSClass ChangeSpsClass
        {
            get { return _changeSpsClass; }
        }

        // Get context wide builder objects (transaction and schema manager)
        protected override SchemaBuilderSchemaClass GetSchemaBuilderSchemaClass
        {
            // Creates a new builder each time it is read; Execute reads it once, after
            // _transaction has been assigned.
            get { return new SchemaBuilderObjectClass(_manager, _transaction, _schemaBuilder); }
        }

        public SchemaBuilderObjectClass SchemaBuilderObjectClass
        {
            // Null until Execute has created the builder; during InternalExecute it is the
            // instance returned by GetSchemaBuilderSchemaClass.
            get { return _schemaBuilderSchemaClass as SchemaBuilderObjectClass; }
        }

    }
}
