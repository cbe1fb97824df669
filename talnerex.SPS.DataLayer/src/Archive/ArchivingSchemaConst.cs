/*
 * Supplies the archive schema name and the inner and outer relation labels, and builds relation
 * table names from a class name and an attribute name. It also decides whether an object attribute
 * takes part in relations.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Archive
{
    static class ArchivingSchemaConst
    {
        public const string DbSchema = "Archive";
        public const string RelationInner = "Inner";
        public const string RelationOuter = "Outer";
        public static string RelationTableName(IAttribute attribute)
        {
            // The class name comes from the schema class that owns the attribute.
            return RelationTableName(attribute.BelongsToSchemaObjectClass.Name, attribute.Name);
        }
        public static string RelationTableName(string className, string attributeName)
        {
            // For class Order and attribute Items, the result is Order-Items.
            return $"{className}-{attributeName}";
        }
        public static bool IsRelationRelevantAttribute(ObjectAttribute objectAttribute)
        {
            return (
                objectAttribute.IsVirtual &&
                (objectAttribute.ImplementedRelation != null) &&
                !objectAttribute.IsUsedInTypeAttribute &&
                (objectAttribute.RelationOtherSide.ClassType != Schema.ObjectClassType.LanguageClass) &&
                (objectAttribute.RelationOtherSide.ClassType != Schema.ObjectClassType.StagingClass));
        }
    }
}
