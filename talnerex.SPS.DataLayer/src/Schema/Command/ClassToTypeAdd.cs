/*
 * Adds a class to a type with a given cardinality and protection level. It uses the type builder
 * from TypeCommand and the stored schema object of the target type.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class ClassToTypeAdd : TypeCommand
    {
        private readonly SPSClass _newSpsClass;
        private readonly Cardinality _cardinality;
        private readonly ProtectionLevel _protectionLevel;

        public ClassToTypeAdd(SchemaManager manager, SchemaBuilder schemaBuilder, SPSType spsType, SPSClass newSpsClass, Cardinality cardinality, ProtectionLevel protectionLevel)
            : base(manager, schemaBuilder, spsType)
        {
            _newSpsClass = newSpsClass;
            _cardinality = cardinality;
            _protectionLevel = protectionLevel;
        }

        protected override void InternalExecute()
        {
            // On-demand loading is always passed as Disabled, so callers cannot choose it through
            // this command.
            ObjectTypeBuilder.AddSPSClassToType(_newSpsClass, SpsTypeToChange.SchemaObjectType, _cardinality, OnDemandLoad.Disabled, _protectionLevel);
        }
    }
}
