/*
 * Extends the customizable-class changer for common classes. After a class rename, it rebuilds the
 * common rules of custom common and simple custom common classes in the database. It also rebuilds
 * the common constraint of every type that uses the class.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    internal class DdChangerCommonClass : DdChangerCustomizableClass
    {
        public DdChangerCommonClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
            : base(schemaBuilderSchemaClass)
        {
        }

        protected override void CommonRulesForRename(ObjectClass objectClass)
        {
            if (objectClass.ClassType == ObjectClassType.CustomCommonClass
                    || objectClass.ClassType == ObjectClassType.SimpleCustomCommonClass)
            {
                // True is passed here, unlike the false passed when attributes are added or
                // removed.
                SchemaBuilderDbRules.AddCommonRulesToDb(objectClass, true, objectClass.FirstTable.StoredIn);
                foreach (ObjectType type in objectClass.UsedInTypeTable)
                {
                    SchemaBuilderDbRules.AddTypeCommonConstraintToDb(type, type.SchemaObjectClass.FirstTable.StoredIn);
                }
            }
        }
    }

}
