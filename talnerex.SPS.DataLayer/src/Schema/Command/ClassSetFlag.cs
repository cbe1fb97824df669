/*
 * Sets one schema flag on a class. The flag is stored at construction and, on execution, passed to
 * the class builder together with the class given to the base.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class ClassSetFlag : ClassCommand
    {
        private readonly SchemaObjectFlag _flag;

        public ClassSetFlag(SchemaManager manager, SchemaBuilder schemaBuilder, SPSClass spsClass, SchemaObjectFlag flag) : base(manager, schemaBuilder, spsClass)
        {
            _flag = flag;
        }

        protected override void InternalExecute()
        {
            SchemaBuilderObjectClass.SetFlagSPSClass(ChangeSpsClass, _flag);
        }
    }
}
