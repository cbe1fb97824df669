/*
 * Schema command that makes an attribute the auto-number attribute of a type. The constructor
 * stores the attribute, digit count and prefix, and InternalExecute passes them with the type to
 * ObjectTypeBuilder.SetAutoNumberAttribute.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class TypeAutoNumberingAdder : TypeCommand
    {
        private readonly SPSAttribute _autoNumberAttribute;
        private readonly string _prefix;
        private readonly int _digits;

        public TypeAutoNumberingAdder(SchemaManager manager, SchemaBuilder schemaBuilder, SPSType spsType, SPSAttribute autoNumberAttribute, int digits, string prefix)
            : base(manager, schemaBuilder, spsType)
        {
            this._autoNumberAttribute = autoNumberAttribute;
            this._digits = digits;
            this._prefix = prefix;
        }

        protected override void InternalExecute()
        {
            this.ObjectTypeBuilder.SetAutoNumberAttribute(SpsTypeToChange, _autoNumberAttribute, _digits, _prefix);

        }
    }
}
