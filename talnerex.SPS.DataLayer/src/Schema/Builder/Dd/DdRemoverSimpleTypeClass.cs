/*
 * Removes a simple type class, refusing the delete when any type still uses it, in addition to the
 * base checks.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    internal class DdRemoverSimpleTypeClass : DdRemover
    {
        public DdRemoverSimpleTypeClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass) : base(
            schemaBuilderSchemaClass)
        {
        }

        protected override void CheckDeleteAllowedConditions(ObjectClass checkClass)
        {
            base.CheckDeleteAllowedConditions(checkClass);

            // Any entry in UsedInTypeTable blocks the delete with SimpleTypeClassUsedInType.
            if (checkClass.UsedInTypeTable.Count > 0)
            {
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "SimpleTypeClassUsedInType",
                    checkClass.Name);
            }
        }
    }
}
