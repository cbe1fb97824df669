/*
 * Changes existing attributes in the schema. One path converts a decimal attribute to currency,
 * resizing its database column, retyping its schema record and adding a currency-code attribute
 * through the class-type-specific DD changer. The other path validates and applies a new scale and
 * precision, first to the database column, then to the object attribute and its stored data
 * attribute, and finally to the SPSAttribute's internal values.
 */
using talnerex.SPS.DataLayer.Schema.Builder.Dd;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Attribute
{
    internal class AttributeChanger : SchemaCommand
    {
        public AttributeChanger(SchemaBuilderSchemaClass schemaBuilderSchemaClass) : base(schemaBuilderSchemaClass)
        {
        }

        internal void ChangeDecimalAttributeToCurrency(SPSAttribute spsAttribute)
        {
            // Only on DB level the precision has to be changed to 19
            if (spsAttribute.Precision != SchemaManager.CurrencyPrecision)
            {
                // ResizeDecimal throws unless the type is DecimalType, so the attribute is
                // switched temporarily and set back to Currency afterwards.
                spsAttribute.AttributeValueType = AttributeType.DecimalType;
                ResizeDecimal(spsAttribute, SchemaManager.CurrencyScale, SchemaManager.CurrencyPrecision);
                spsAttribute.InternalPrecision = SchemaManager.CurrencyPrecision;
                spsAttribute.AttributeValueType = AttributeType.Currency;
            }

            var sotAttribute = spsAttribute.SchemaObjectAttribute;
            sotAttribute.AttributeValueType = AttributeType.Currency;
            sotAttribute.UpdateSelf(Manager.WriteContext);

            var createFactory = new DdCommandFactory(SchemaBuilderSchemaClass);
            // The changer is chosen by the type of the class that owns the attribute, so each
            // class kind adds its currency-code attribute in its own way.
            var changer = createFactory.GetChanger(sotAttribute.BelongsToSchemaObjectClass.ClassType);

            changer.AddCurrencyCodeAttribute(spsAttribute, sotAttribute.BelongsToSchemaObjectClass);
        }

        /// <summary>
        /// Precision must lie in 1 to 38, and scale in 0 to precision. For example, precision 10
        /// with scale 4 passes, while scale 11 fails with AttributeScaleNotAllowed.
        /// </summary>
        internal void ResizeDecimal(SPSAttribute spsAttribute, int newScale, int newPrecision)
        {
            if (spsAttribute.AttributeValueType != AttributeType.DecimalType)
            {
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "AttributeNoDecimalAttribute",
                    spsAttribute.Name);
            }

            if (newPrecision < 1 || newPrecision > 38)
            {
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "AttributePrecisionToLarge",
                    spsAttribute.Name);
            }

            if (newScale < 0 || newScale > newPrecision)
            {
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "AttributeScaleNotAllowed",
                    spsAttribute.Name);
            }

            var objectAttribute = spsAttribute.SchemaObjectAttribute;

            // The schema and database change happens before the SPSAttribute's internal scale and
            // precision are updated, so a failure there leaves them unchanged.
            ResizeDecimalObjectAttribute(newScale, newPrecision, objectAttribute);

            spsAttribute.InternalScale = newScale;
            spsAttribute.InternalPrecision = newPrecision;
        }

        private void ResizeDecimalObjectAttribute(int newScale, int newPrecision,
            Internal.ObjectAttribute objectAttribute)
        {
            // The database column is resized first. If that throws, neither metadata record has
            // been modified.
            SchemaBuilderDb.ResizeDecimalAttributeInDb(objectAttribute, newScale, newPrecision);

            objectAttribute.Scale = newScale;
            objectAttribute.Precision = newPrecision;

            objectAttribute.StoredInSchemaDataAttribute.Scale = newScale;
            objectAttribute.StoredInSchemaDataAttribute.Precision = newPrecision;

            // Both records are persisted so the object attribute and the stored data attribute
            // agree on the new size.
            objectAttribute.UpdateSelf(Manager.WriteContext);
            objectAttribute.StoredInSchemaDataAttribute.UpdateSelf(Manager.WriteContext);
        }
    }
}
