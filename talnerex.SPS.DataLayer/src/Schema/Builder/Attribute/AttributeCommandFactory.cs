/*
 * Hands out attribute creators and changers that all share one SchemaBuilderSchemaClass.
 */
namespace talnerex.SPS.DataLayer.Schema.Builder.Attribute
{
    internal class AttributeCommandFactory
    {
        private readonly SchemaBuilderSchemaClass _schemaBuilderSchemaClass;

        public AttributeCommandFactory(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
        {
            _schemaBuilderSchemaClass = schemaBuilderSchemaClass;
        }

        /// <summary>
        /// Currency and ExpressionGuidType get specialised creators, and every other type uses the
        /// base AttributeCreator.
        /// </summary>
        public AttributeCreator GetCreator(AttributeType attributeType)
        {
            switch (attributeType)
            {
                case AttributeType.Currency:
                    return new AttributeCreatorCurrency(_schemaBuilderSchemaClass);

                case AttributeType.ExpressionGuidType:
                    return new AttributeCreatorExpressionGuid(_schemaBuilderSchemaClass);
                
                default:
                    return new AttributeCreator(_schemaBuilderSchemaClass);
            }
        }

        public AttributeChanger GetChanger()
        {
            return new AttributeChanger(_schemaBuilderSchemaClass);
        }
    }
}
