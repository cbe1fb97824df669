/*
 * Maps an ObjectClassType to the command object that creates, removes or changes a class of that
 * type, and hands each one the same SchemaBuilderSchemaClass. Every call returns a new instance,
 * and any type without its own case falls back to the base DdCreator, DdRemover or DdChanger. The
 * three tables differ. PickupValueClass has a creator of its own but uses the base remover and
 * changer. CustomTypeClass is special only when changing. CustomCommonClass and
 * SimpleCustomCommonClass share one remover and one changer but get separate creators.
 */
namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    internal class DdCommandFactory
    {
        /// <summary>
        /// Shared context that is passed on to every command this factory builds.
        /// </summary>
        private readonly SchemaBuilderSchemaClass _schemaBuilderSchemaClass;

        public DdCommandFactory(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
        {
            _schemaBuilderSchemaClass = schemaBuilderSchemaClass;
        }

        public DdCreator GetCreator(ObjectClassType ddType)
        {
            switch (ddType)
            {
                case ObjectClassType.QueryResultClass:
                    // QueryResultClass uses the reference-class creator, which adds a relation to
                    // the reference class and the Query_* attributes.
                    return new DdCreatorReferenceClass(_schemaBuilderSchemaClass);
                case ObjectClassType.ViewBasedClass:
                    return new DdCreatorViewBasedClass(_schemaBuilderSchemaClass);
                case ObjectClassType.PickupValueClass:
                    return new DdCreatorPickupClass(_schemaBuilderSchemaClass);
                case ObjectClassType.CustomCommonClass:
                    return new DdCreatorCommonClass(_schemaBuilderSchemaClass);
                case ObjectClassType.SimpleCustomCommonClass:
                    return new DdCreatorSimpleCommonClass(_schemaBuilderSchemaClass);
                case ObjectClassType.SimpleCustomTypeClass:
                    return new DdCreatorSimpleTypeClass(_schemaBuilderSchemaClass);
                default:
                    // Used for every type not listed above, including CustomTypeClass and plain
                    // classes.
                    return new DdCreator(_schemaBuilderSchemaClass);
            }
        }

        public DdRemover GetRemover(ObjectClassType ddType)
        {
            switch (ddType)
            {
                case ObjectClassType.SimpleCustomTypeClass:
                    return new DdRemoverSimpleTypeClass(_schemaBuilderSchemaClass);
                case ObjectClassType.QueryResultClass:
                    return new DdRemoverQueryResultClass(_schemaBuilderSchemaClass);
                case ObjectClassType.CustomCommonClass:
                case ObjectClassType.SimpleCustomCommonClass:
                    // Both common-class kinds are removed the same way.
                    return new DdRemoverCommonClass(_schemaBuilderSchemaClass);
                case ObjectClassType.ViewBasedClass:
                    return new DdRemoverViewBasedClass(_schemaBuilderSchemaClass);
                default:
                    return new DdRemover(_schemaBuilderSchemaClass);
            }
        }

        public DdChanger GetChanger(ObjectClassType ddType)
        {
            switch (ddType)
            {
                case ObjectClassType.CustomCommonClass:
                case ObjectClassType.SimpleCustomCommonClass:
                    return new DdChangerCommonClass(_schemaBuilderSchemaClass);
                case ObjectClassType.CustomTypeClass:
                case ObjectClassType.SimpleCustomTypeClass:
                    // Custom type classes of both kinds share one changer, which DdCreator also
                    // asks for when it sets up relations.
                    return new DdChangerCustomizableClass(_schemaBuilderSchemaClass);
                default:
                    // Covers PickupValueClass, QueryResultClass and ViewBasedClass, so pickup
                    // relations for these come from the base changer.
                    return new DdChanger(_schemaBuilderSchemaClass);
            }
        }
    }
}
