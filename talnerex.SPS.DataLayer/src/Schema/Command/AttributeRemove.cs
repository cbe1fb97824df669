/*
 * Removes one attribute from a class. On execution, the class builder gets the attribute and the
 * class given to the base constructor, not that class's schema object as in the add command.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class AttributeRemove : ClassCommand
    {
        private readonly SPSAttribute _spsAttribute;

        public AttributeRemove(Internal.SchemaManager manager, SchemaBuilder schemaBuilder, SPSClass spsClass, SPSAttribute spsAttribute)
            : base(manager, schemaBuilder, spsClass)
        {
            _spsAttribute = spsAttribute;
        }

        protected override void InternalExecute()
        {
            SchemaBuilderObjectClass.RemoveSPSAttribute(_spsAttribute, ChangeSpsClass);
        }
    }
}
