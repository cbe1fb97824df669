/*
 * Sets one schema flag on a relation. The flag is fixed at construction and, on execution, passed
 * with the relation object itself to the relation builder.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class RelationSetFlag : RelationCommand
    {
        private readonly SchemaObjectFlag _flag;


        public RelationSetFlag(SchemaManager manager, SchemaBuilder schemaBuilder, SPSRelation spsRelation, SchemaObjectFlag flag) : base(manager, schemaBuilder, spsRelation)
        {
            _flag = flag;
        }

        protected override void InternalExecute()
        {
            SchemaBuilderObjectRelation.SetFlagSPSRelation(SPSRelation, _flag);
        }
    }
}
