using System;
using System.Collections.Generic;

using Valnonex.Contracts.Platform.Schema.DataContracts;
using Valnonex.Contracts.Platform.Schema.ServiceContracts;
using Valnonex.Services.Client;


namespace Valnonex.Workflows.Activities.Common.Data.Schema
{
    /// <summary>
    /// Front for schema queries; lookups by id or name go through the shared cache, while the list
    /// and validation calls always reach the service.
    /// </summary>
    public class SchemaMetaData
    {
        private static readonly MetaInfoCacheProvider _cacheProvider = new MetaInfoCacheProvider();

        /// <summary>
        ///     Provides all configuration items with name starting by the input string. Intented for autocomplete
        ///     and browser dialogs.
        /// </summary>
        public List<SchemaEntryDescriptor> GetConfigurationItems(string nameStartsWith)
        {
            // The ExecuteRest result feeds a List constructor, which throws if the service returns
            // null.
            return new List<SchemaEntryDescriptor>(GenericServiceFactory.ExecuteRest<ISchemaMetaData, SchemaEntryDescriptor[]>(s => s.GetConfigurationItems(nameStartsWith, default(ConfigurationItemRequestOptions))));
        }

        /// <summary>
        ///     Provides all data definition items with name starting by the input string. Intented for autocomplete
        ///     and browser dialogs.
        /// </summary>
        public List<SchemaEntryDescriptor> GetDataDefinitions(string nameStartsWith)
        {
            return new List<SchemaEntryDescriptor>(GenericServiceFactory.ExecuteRest<ISchemaMetaData, SchemaEntryDescriptor[]>(
                s => s.GetDataDefinitions(nameStartsWith, default(DataDefinitionRequestOptions))));
        }

        /// <summary>
        ///     Provides a configuration item schema information by its id.
        /// </summary>
        public SchemaConfigurationItem GetConfigurationItemById(Guid id)
        {
            return _cacheProvider.GetConfigurationItemById(id);
        }

        /// <summary>
        ///     Provides a configuration item schema information by its name.
        /// </summary>
        public SchemaConfigurationItem GetConfigurationItemByName(string name)
        {
            return _cacheProvider.GetConfigurationItemByName(name);
        }

        /// <summary>
        ///     Provides a data definition item schema information by its id.
        /// </summary>
        public SchemaDataDefinition GetDataDefinitionById(Guid id)
        {
            return _cacheProvider.GetDataDefinitionById(id);
        }

        /// <summary>
        ///     Provides a data definition item schema information by its name.
        /// </summary>
        public SchemaDataDefinition GetDataDefinitionByName(string name)
        {
            return _cacheProvider.GetDataDefinitionByName(name);
        }

        /// <summary>
        ///     Verifies if a data definition's column expression is correct.
        /// </summary>
        public SchemaValidationResult ValidateColumn(string baseEntryId, string asql)
        {
            // Sends the expression to the service, which checks it against the base entry; nothing
            // is cached.
            return GenericServiceFactory.ExecuteRest<ISchemaMetaData, SchemaValidationResult>(s => s.ValidateColumn(baseEntryId, asql));
        }

        /// <summary>
        ///     Verifies if a data definition's filter expression is correct.
        /// </summary>
        public SchemaValidationResult ValidateCondition(string baseEntryId, string asql)
        {
            return GenericServiceFactory.ExecuteRest<ISchemaMetaData, SchemaValidationResult>(s => s.ValidateCondition(baseEntryId, asql));
        }
    }
}
