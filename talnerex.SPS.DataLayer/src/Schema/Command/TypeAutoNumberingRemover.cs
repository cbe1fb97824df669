/*
 * Removes auto-numbering from a type as a command, passing the command's target type to the object
 * type builder's auto-number attribute removal.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;


namespace talnerex.SPS.DataLayer.Schema.Command
{
    class TypeAutoNumberingRemover : TypeCommand
    {
        public TypeAutoNumberingRemover(SchemaManager manager, SchemaBuilder schemaBuilder, SPSType spsType)
            : base(manager, schemaBuilder, spsType)
        { }

        /// <summary>
        /// The command adds no checks of its own here.
        /// </summary>
        protected override void InternalExecute()
        {
            ObjectTypeBuilder.RemoveAutoNumberAttribute(SpsTypeToChange);
        }
    }
}
