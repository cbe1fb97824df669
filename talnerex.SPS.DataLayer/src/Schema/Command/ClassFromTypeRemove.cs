/*
 * Schema command that, when executed, removes the SPSClass given at construction from the type
 * being changed, by delegating to ObjectTypeBuilder.RemoveSPSClassFromType.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class ClassFromTypeRemove : TypeCommand
    {
        private readonly SPSClass _spsClass;

        public ClassFromTypeRemove(SchemaManager manager, SchemaBuilder schemaBuilder, SPSType spsType, SPSClass spsClass)
            : base(manager, schemaBuilder, spsType)
        {
            _spsClass = spsClass;
        }

        protected override void InternalExecute()
        {
            this.ObjectTypeBuilder.RemoveSPSClassFromType(SpsTypeToChange, _spsClass);

        }
    }
}
