/*
 * Sets one schema flag on a type. The flag is fixed at construction and, on execution, passed with
 * the type object itself to the type builder.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class TypeSetFlag : TypeCommand
    {
        private readonly SchemaObjectFlag _flag;


        public TypeSetFlag(SchemaManager manager, SchemaBuilder schemaBuilder, SPSType spsType, SchemaObjectFlag flag)
            : base(manager, schemaBuilder, spsType)
        {
            _flag = flag;
        }

        protected override void InternalExecute()
        {
            ObjectTypeBuilder.SetFlagSPSType(SpsTypeToChange, _flag);
        }
    }
}
