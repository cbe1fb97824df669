/*
 * Creates the schema record for an attribute of a new class. It copies the SPSAttribute's settings
 * into a new ObjectAttribute, inserts it through the manager's write context, and passes both to
 * the public schema class. The expression-based Create is refused here and left to subclasses.
 */
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Attribute
{
    internal class AttributeCreator : SchemaCommand
    {
        public AttributeCreator(SchemaBuilderSchemaClass schemaBuilderSchemaClass) : base(schemaBuilderSchemaClass)
        {
        }

        public virtual Internal.ObjectAttribute CreateInSchema(SPSClass newClass, SPSAttribute spsAttribute)
        {
            // The new record reuses the SPSAttribute's ID, so both refer to the same attribute
            // identity.
            var objectAttribute = new Internal.ObjectAttribute(spsAttribute.ID,
                spsAttribute.Name,
                newClass.SchemaObjectClass,
                spsAttribute.AttributeValueType,
                spsAttribute.UseForProxy,
                spsAttribute.AllowNull, Manager);

            objectAttribute.Description = spsAttribute.Description;
            objectAttribute.PrimaryKey = spsAttribute.PrimaryKey;

            objectAttribute.AttributeLength = spsAttribute.AttributeLength;
            objectAttribute.Scale = spsAttribute.Scale;
            objectAttribute.Precision = spsAttribute.Precision;

            objectAttribute.DefaultValue = spsAttribute.DefaultValue;
            objectAttribute.LanguageDependent = spsAttribute.LanguageDependent;
            objectAttribute.AutoIncrement = spsAttribute.AutoIncrement;
            objectAttribute.AutoIncrementSeed = spsAttribute.AutoIncrementSeed;
            objectAttribute.ReadOnly = spsAttribute.ReadOnly;
            objectAttribute.HasIndex = spsAttribute.HasIndex;
            objectAttribute.IsSchemaObject = spsAttribute.IsInternalType;
            // The attribute is marked as staging if either the owning class or the attribute
            // itself has the Staging internal type.
            objectAttribute.Staging = newClass.IsInternalType == InternalType.Staging ||
                               spsAttribute.IsInternalType == InternalType.Staging;
            objectAttribute.DisableHistory = spsAttribute.DisableHistory;
            objectAttribute.ProtectionLevel = spsAttribute.ProtectionLevel;
            objectAttribute.DataProtectionIgnored = spsAttribute.DataProtectionIgnored;

            // Inserted before SetInfosToSchemaClass, so that call receives a persisted attribute.
            objectAttribute.InsertSelf(Manager.WriteContext);
            SchemaBuilderPublicSchemaClass.SetInfosToSchemaClass(spsAttribute, objectAttribute);

            return objectAttribute;
        }

        /// <summary>
        /// The base version always throws. AttributeCreatorExpressionGuid overrides it.
        /// </summary>
        public virtual Internal.ObjectAttribute Create(SPSClass newSPSClass, ObjectClass schemaObjectClass, string name,
            BaseExpression expression)
        {
            throw new System.NotSupportedException();
        }
    }
}
