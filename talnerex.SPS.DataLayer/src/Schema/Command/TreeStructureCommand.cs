/*
 * Base for commands that change an object tree structure. It keeps the target structure for
 * subclasses and provides a tree-structure builder by overriding GetSchemaBuilderSchemaClass.
 * Subclasses reach that builder, typed, through SchemaBuilderObjectTreeStructure.
 */
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Builder.Hierarchie;
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal abstract class TreeStructureCommand : BaseCommand
    {
        private readonly ObjectTreeStructure _objectTreeStructure;

        public TreeStructureCommand(SchemaManager manager, SchemaBuilder schemaBuilder, ObjectTreeStructure objectTreeStructure) : base(manager, schemaBuilder)
        {
            _objectTreeStructure = objectTreeStructure;
        }

        protected override SchemaBuilderSchemaClass GetSchemaBuilderSchemaClass
        {
            // Creates a new builder on each read, bound to the manager, transaction and schema
            // builder held by the base.
            get { return new SchemaBuilderObjectTreeStructure(_manager, _transaction, _schemaBuilder); }
        }

        public SchemaBuilderObjectTreeStructure SchemaBuilderObjectTreeStructure
        {
            // Returns null when the held builder is not a tree-structure builder, since the cast
            // uses as.
            get { return _schemaBuilderSchemaClass as SchemaBuilderObjectTreeStructure; }
        }

        protected ObjectTreeStructure ObjectTreeStructure
        {
            get { return _objectTreeStructure; }
        }
    }
}
