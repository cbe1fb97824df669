/*
 * Command that adds one attribute to an existing class. The constructor only stores the attribute.
 * On execution, the class builder gets the attribute together with the stored schema object of the
 * class given to the base constructor.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class AttributeAdd : ClassCommand
    {
        private readonly SPSAttribute _newAttribute;

        public AttributeAdd(SchemaManager manager, SchemaBuilder schemaBuilder, SPSClass spsClass, SPSAttribute newAttribute)
            : base(manager, schemaBuilder, spsClass)
        {
            _newAttribute = newAttribute;
        }

        protected override void InternalExecute()
        {
            SchemaBuilderObjectClass.AddSPSAttributeToClass(_newAttribute, ChangeSpsClass.SchemaObjectClass);
        }
    }
}
