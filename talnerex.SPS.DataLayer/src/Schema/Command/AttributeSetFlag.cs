/*
 * Sets one schema flag on an attribute through the class builder. The base receives no class, so
 * only the attribute and the flag, both fixed at construction, are passed on execution.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class AttributeSetFlag : ClassCommand
    {
        private readonly SPSAttribute _changedAttribute;
        private readonly SchemaObjectFlag _flag;

        public AttributeSetFlag(SchemaManager manager, SchemaBuilder schemaBuilder, SPSAttribute changedAttribute, SchemaObjectFlag flag) : base(manager, schemaBuilder, null)
        {
            _changedAttribute = changedAttribute;
            _flag = flag;
        }

        protected override void InternalExecute()
        {
            SchemaBuilderObjectClass.SetFlagSPSAttribute(_changedAttribute,_flag);
        }
    }
}
