/*
 * Adds an internal, read-only attribute whose value comes from a query expression, to both the
 * schema and the database.
 */
using System;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Attribute
{
    internal class AttributeCreatorExpressionGuid : AttributeCreator
    {
        public AttributeCreatorExpressionGuid(SchemaBuilderSchemaClass schemaBuilderSchemaClass) : base(schemaBuilderSchemaClass)
        {
        }

        public override ObjectAttribute Create(SPSClass newSPSClass, ObjectClass schemaObjectClass, string name, BaseExpression expression)
        {

            // Type, proxy role and null setting are fixed here, and nothing is taken from an
            // SPSAttribute.
            var objectAttribute = new ObjectAttribute(SequentialGuid.NewSqlGuid(), name, schemaObjectClass, AttributeType.ExpressionGuidType, AttributeProxyRole.ForProxy,
                AttributeAllowNull.AllowNull, Manager);

            objectAttribute.IsSchemaObject = InternalType.Internal;
            objectAttribute.ReadOnly = AttributeReadOnly.ReadOnly;
            objectAttribute.ProtectionLevel = ProtectionLevel.NotSet;
            
            objectAttribute.InsertSelf(Manager.WriteContext);

            // The column is added to the class's first table, on that table's own connector, built
            // from the given expression.
            var table = schemaObjectClass.FirstTable;
            SchemaBuilderDb.AddAttributeToDb(objectAttribute, expression, table, table.StoredIn);

            // The wrapper is added only to the in-memory attribute collection of the new class.
            var new_spsAttribute = new SPSAttribute(objectAttribute, this.SchemaBuilder, Manager);
            newSPSClass.AttributeCollection.AddOnlyToCollection(new_spsAttribute);

            return objectAttribute;
        }
    }
}
