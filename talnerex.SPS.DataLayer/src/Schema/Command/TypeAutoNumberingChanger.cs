/*
 * Schema command that changes the digit count and prefix of a type's auto-numbering. It keeps the
 * type's current AutoNumberAttribute, read when the command executes, and passes it with the new
 * values to UpdateAutoNumberTrigger.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class TypeAutoNumberingChanger : TypeCommand
    {
        private readonly string _prefix;
        private readonly int _digits;

        public TypeAutoNumberingChanger(SchemaManager manager, SchemaBuilder schemaBuilder, SPSType spsType, int digits, string prefix)
            : base(manager, schemaBuilder, spsType)
        {
            this._digits = digits;
            this._prefix = prefix;
        }

        protected override void InternalExecute()
        {
            this.ObjectTypeBuilder.UpdateAutoNumberTrigger(SpsTypeToChange, SpsTypeToChange.AutoNumberAttribute, _digits, _prefix);

        }
    }
}
