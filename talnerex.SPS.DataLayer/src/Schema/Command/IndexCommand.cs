/*
 * Base for commands that change an index. It stores the target index for subclasses and provides a
 * data-index builder, which is exposed typed through SchemaBuilderDataIndex.
 */
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal abstract class IndexCommand : BaseCommand
    {
        private readonly SPSIndex spsIndex;

        public IndexCommand(SchemaManager manager, SchemaBuilder schemaBuilder, SPSIndex spsIndex) : base(manager, schemaBuilder)
        {
            this.spsIndex = spsIndex;
        }

        protected SPSIndex SPSIndex
        {
            get { return spsIndex; }
        }

        protected override SchemaBuilderSchemaClass GetSchemaBuilderSchemaClass
        {
            // Each read builds a new SchemaBuilderDataIndex from the manager, transaction and
            // schema builder held by the base.
            get { return new SchemaBuilderDataIndex(_manager, _transaction, _schemaBuilder); }
        }

        public SchemaBuilderDataIndex SchemaBuilderDataIndex
        {
            // Yields null when the held builder is of another type, since the cast uses as.
            get { return _schemaBuilderSchemaClass as SchemaBuilderDataIndex; }
        }
    }
}
