/*
 * Creates a currency attribute through the base creator, then inserts an internal companion
 * attribute of type CurrencyCode beside it in the same class.
 */
using System;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Attribute
{
    internal class AttributeCreatorCurrency : AttributeCreator
    {
        public AttributeCreatorCurrency(SchemaBuilderSchemaClass schemaBuilderSchemaClass) : base(schemaBuilderSchemaClass)
        {
        }

        public override ObjectAttribute CreateInSchema(SPSClass newClass, SPSAttribute spsAttribute)
        {
            var result = base.CreateInSchema(newClass, spsAttribute);

            // The companion gets a new sequential GUID and the name plus "__CC", for example
            // "Price__CC". It copies the proxy and null settings of the currency attribute.
            var sotCurrencycodeAttribute = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                spsAttribute.Name + "__CC",
                newClass.SchemaObjectClass,
                AttributeType.CurrencyCode,
                spsAttribute.UseForProxy,
                spsAttribute.AllowNull, Manager);

            sotCurrencycodeAttribute.IsSchemaObject = InternalType.Internal;
            sotCurrencycodeAttribute.AttributeLength = 3;
            sotCurrencycodeAttribute.DefaultValue = SPSDataEngine.Instance().DefaultCurrencyCode;

            // Only the schema record is inserted here. No database column or SPSAttribute is
            // created for the companion, and the currency attribute is still what gets returned.
            sotCurrencycodeAttribute.InsertSelf(Manager.WriteContext);

            return result;
        }
    }
}
