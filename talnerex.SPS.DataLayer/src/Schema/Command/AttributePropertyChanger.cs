/*
 * Applies edits made to an attribute to the stored schema. It compares each property of the
 * attribute with the same property of its SchemaObjectAttribute, which holds the stored state, and
 * calls one class-builder operation for each difference. The base receives no class, so the
 * attribute alone identifies the target. The steps run in a fixed order: name, string length,
 * decimal size, language dependency, history, default value, nullability, type conversions,
 * protection level and data protection.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal class AttributePropertyChanger : ClassCommand
    {
        private readonly SPSAttribute _changedAttribute;

        public AttributePropertyChanger(SchemaManager manager, SchemaBuilder schemaBuilder, SPSAttribute changedAttribute)
            : base(manager, schemaBuilder, null)
        {
            _changedAttribute = changedAttribute;
        }

        protected override void InternalExecute()
        {
            if (_changedAttribute.Name != _changedAttribute.SchemaObjectAttribute.Name)
            {
                SchemaBuilderObjectClass.RenameSPSAttribute(_changedAttribute, _changedAttribute.Name);
            }

            // A StringType attribute is resized only when its length differs from the stored one.
            // A StringTypeShort attribute is resized on every execution, whatever the lengths. No
            // other type reaches this call.
            if ((_changedAttribute.AttributeLength != _changedAttribute.SchemaObjectAttribute.AttributeLength && _changedAttribute.AttributeValueType == AttributeType.StringType) ||
                _changedAttribute.AttributeValueType == AttributeType.StringTypeShort)
            {
                SchemaBuilderObjectClass.ResizeSPSAttribute(_changedAttribute, _changedAttribute.AttributeLength);
            }

            // Runs only when the new type is DecimalType, so an attribute being turned into
            // Currency is not resized here. For example, a stored precision of 10 and scale of 2
            // changed to precision 12 passes the first test, and ResizeDecimal is called with both
            // new values.
            if ((_changedAttribute.Scale != _changedAttribute.SchemaObjectAttribute.Scale || _changedAttribute.Precision != _changedAttribute.SchemaObjectAttribute.Precision) &&
                _changedAttribute.AttributeValueType == AttributeType.DecimalType)
            {
                SchemaBuilderObjectClass.ResizeDecimal(_changedAttribute, _changedAttribute.Scale, _changedAttribute.Precision);
            }

            // Supported sets language dependency; any other value removes it.
            if (_changedAttribute.LanguageDependent != _changedAttribute.SchemaObjectAttribute.LanguageDependent)
            {
                if (_changedAttribute.LanguageDependent == LanguageDependent.Supported)
                    SchemaBuilderObjectClass.SetLanguageDependencySPSAttribute(_changedAttribute);
                else SchemaBuilderObjectClass.RemoveLanguageDependencySPSAttribute(_changedAttribute);
            }

            // True disables history for the attribute; false enables it again.
            if (_changedAttribute.DisableHistory != _changedAttribute.SchemaObjectAttribute.DisableHistory)
            {
                if (_changedAttribute.DisableHistory)
                    SchemaBuilderObjectClass.DisableHistoryForAttribute(_changedAttribute);
                else
                    SchemaBuilderObjectClass.EnableHistoryForAttribute(_changedAttribute);
            }

            if (_changedAttribute.DefaultValue != _changedAttribute.SchemaObjectAttribute.DefaultValue)
            {
                SchemaBuilderObjectClass.SetDefaultForSPSAttribute(_changedAttribute, _changedAttribute.DefaultValue);
            }

            if (_changedAttribute.AllowNull != _changedAttribute.SchemaObjectAttribute.AllowNull)
            {
                SchemaBuilderObjectClass.ChangeAllowNullForAttribute(_changedAttribute);
            }
            // Only two type conversions are handled: DecimalType to Currency and StringType to
            // TextType. Each needs both the new type and the stored type to match. No other type
            // change is applied by this command.
            if (_changedAttribute.AttributeValueType == AttributeType.Currency && _changedAttribute.SchemaObjectAttribute.AttributeValueType == AttributeType.DecimalType)
                SchemaBuilderObjectClass.ChangeDecimalAttributeToCurrency(_changedAttribute);
            if (_changedAttribute.AttributeValueType == AttributeType.TextType && _changedAttribute.SchemaObjectAttribute.AttributeValueType == AttributeType.StringType)
            {
                SchemaBuilderObjectClass.ChangeStringAttributeToText(_changedAttribute);
            }

            if (_changedAttribute.ProtectionLevel != _changedAttribute.SchemaObjectAttribute.ProtectionLevel)
            {
                SchemaBuilderObjectClass.UpdateProtectionLevelSPSAttribute(_changedAttribute, _changedAttribute.ProtectionLevel);
            }

            if (_changedAttribute.DataProtectionIgnored != _changedAttribute.SchemaObjectAttribute.DataProtectionIgnored)
            {
                SchemaBuilderObjectClass.UpdateDataProtectionSPSAttribute(_changedAttribute, _changedAttribute.DataProtectionIgnored);
            }
        }
    }
}
