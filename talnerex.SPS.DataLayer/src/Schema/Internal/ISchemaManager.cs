using System;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Schema.Internal.DataProtection;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// API for Schema Manager.
    /// </summary>
    public interface ISchemaManager
    {
        /// <summary>
        /// Determines whether [contains class] [the specified class name].
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns>
        ///   <c>true</c> if [contains class] [the specified class name]; otherwise, <c>false</c>.
        /// </returns>
        bool ContainsClass(string className);

        /// <summary>
        /// Determines whether [contains class] [the specified class ID].
        /// </summary>
        /// <param name="classID">The class ID.</param>
        /// <returns>
        ///   <c>true</c> if [contains class] [the specified class ID]; otherwise, <c>false</c>.
        /// </returns>
        bool ContainsClass(Guid classID);

        /// <summary>
        /// Gets the class with the given className.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns></returns>
        IDataDefinition GetClass(string className);

        /// <summary>
        /// Gets the class by given class ID.
        /// </summary>
        /// <param name="classID">The class ID.</param>
        /// <returns></returns>
        IDataDefinition GetClass(Guid classID);

        /// <summary>
        /// Gets the configuration items.
        /// </summary>
        /// <value>
        /// The configuration items.
        /// </value>
        IDictionarySchemaBase<IConfigurationItem> ConfigurationItems { get; }

        /// <summary>
        /// Gets the data definitions.
        /// </summary>
        /// <value>
        /// The data definitions.
        /// </value>
        IDictionarySchemaBase<IDataDefinition> DataDefinitions { get; }

        /// <summary>
        /// Gets the relations.
        /// </summary>
        /// <value>
        /// The relations.
        /// </value>
        IDictionarySchemaBase<IRelation> Relations { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is security initialized.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is security initialized; otherwise, <c>false</c>.
        /// </value>
        bool IsSecurityInitialized { get; }

        /// <summary>
        /// Gets the SQL security.
        /// </summary>
        /// <param name="typeIds">The type ids.</param>
        /// <param name="userFragmentId">The user fragment id.</param>
        /// <returns></returns>
        ISqlReadSecurity GetSqlSecurity(Guid[] typeIds, Guid userFragmentId);

        /// <summary>
        /// Returns the AttributeSecurityDenyRules for the current user
        /// </summary>
        /// <value>The current user rules.</value>
        AttributeSecurityDenyRules CurrentUserRules { get; }

        /// <summary>
        /// Gets the protected data definition.
        /// </summary>
        /// <value>
        /// The protected data definition.
        /// </value>
        IProtectedDataItems ProtectedDataItems { get; }

        /// <summary>
        /// Gets the no dimension security.
        /// </summary>
        /// <param name="typeId">The type id.</param>
        /// <param name="userId">The user id.</param>
        /// <returns></returns>
        AccessTupel GetNoDimensionSecurity(Guid typeId, Guid userId);

        /// <summary>
        /// Gets the Version Main Number of Data Layer Model
        /// </summary>
        int VersionMain { get; }

        /// <summary>
        /// Gets the Version Minor Number of Data Layer
        /// </summary>
        int VersionMinor { get; }
    }
}
