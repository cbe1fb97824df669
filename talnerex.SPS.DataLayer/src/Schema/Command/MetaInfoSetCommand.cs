/*
 * Sets one named meta-info value on a schema object. The name and value are fixed at construction.
 * Execution passes them, with the internal object of the given SPSBase, to the public schema-class
 * builder.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class MetaInfoSetCommand : SPSBaseCommand
    {
        private readonly string _name;
        private readonly string _value;

        public MetaInfoSetCommand(SchemaManager manager, SchemaBuilder schemaBuilder, SPSBase spsBase, string name, string value) : base(manager, schemaBuilder, spsBase)
        {
            _name = name;
            _value = value;
        }

        protected override void InternalExecute()
        {
            SchemaBuilderPublicSchemaClass.SetMetaInfoToSchemaClass(SPSBase.InternalObject, _name, _value);
        }
    }
}
