using System;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder
{
    /// <summary>
    /// Base for schema builders: resolves the schema-creating connector for a data connection and
    /// hands it to caller code.
    /// </summary>
    internal class SchemaBuilderDbCore
    {
        protected readonly SchemaManager _schemaManager;
        /// <summary>
        /// Not readonly, unlike _schemaManager, so derived builders may replace it.
        /// </summary>
        protected QueryCommandBuilder _commandBuilder;

        public SchemaBuilderDbCore(SchemaManager schemaManager, QueryCommandBuilder commandBuilder)
        {
            _schemaManager = schemaManager;
            _commandBuilder = commandBuilder;
        }

        /// <summary>
        /// Utility method, provide code for the following repeated actions:
        ///   - Parse the connector
        ///   - Cast to <see cref="ConnectorType.SchemaCreator"/> type if found
        ///   - Throw an error if not correct type
        /// </summary>
        public void ConnectorAction(SchemaDataConnector connector, Action<ISchemaCreatorConnector> action)
        {
            var dataConnector = GetSchemaCreatorConnector(connector);

            // The lookup runs before the action, so a missing connector throws and the action is
            // never invoked.
            action.Invoke(dataConnector);
        }

        /// <summary>
        /// Utility method, provide code for the following repeated actions:
        ///   - Parse the connector
        ///   - Cast to <see cref="ConnectorType.SchemaCreator"/> type if found
        ///   - Throw an error if not correct type
        /// </summary>
        public T ConnectorFunction<T>(SchemaDataConnector connector, Func<ISchemaCreatorConnector, T> func)
        {
            var dataConnector = GetSchemaCreatorConnector(connector);

            return func.Invoke(dataConnector);
        }

        /// <summary>
        /// This method will get the connector for the given data connector, cast to type <see cref="ConnectorType.SchemaCreator"/>.
        /// Throws an error if no connector of that type is found.
        /// </summary>
        private ISchemaCreatorConnector GetSchemaCreatorConnector(SchemaDataConnector dataConnector)
        {
            var schemaConnector = _commandBuilder.GetConnector<ISchemaCreatorConnector>(dataConnector, ConnectorType.SchemaCreator);

            // A null result means no connector of type SchemaCreator exists for this data
            // connector, so callers never receive null.
            if (schemaConnector == null)
            {
                // The error names UpdateCommandBuilder as its source type, not this class, and
                // carries the data connector's name as its argument.
                throw new CommandBuilderException(typeof(UpdateCommandBuilder), "WrongConnectorType", dataConnector.Name);
            }

            return schemaConnector;
        }
    }
}
