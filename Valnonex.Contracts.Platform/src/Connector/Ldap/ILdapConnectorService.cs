using System;
using System.ServiceModel;

namespace Valnonex.Contracts.Platform.Connector.Ldap
{
    /// <summary>
    /// Service for LDAP Domain
    /// </summary>
    [ServiceContract(Namespace = "http://valnonex.com/Services/LdapConnector/v1")]
    public interface ILdapConnectorService
    {
        /// <summary>
        /// Returns current status of managed domain
        /// </summary>
        /// <param name="domainId">Managed domain id</param>
        /// <returns></returns>
        [OperationContract]
        LdapStatus GetStatus(Guid domainId);

        /// <summary>
        /// Gets sync options for LDAP connector bindings
        /// </summary>
        /// <param name="configurationObjectID"></param>
        /// <returns></returns>
        [OperationContract]
        ConfigurationSyncSettings GetConfigurationSyncSettings(Guid configurationObjectID);

        /// <summary>
        /// Update LDAP connector binding sync options
        /// </summary>
        /// <param name="configurationObjectID"></param>
        /// <param name="syncSettings"></param>
        /// <returns></returns>
        [OperationContract]
        void UpdateConfigurationSyncSettings(Guid configurationObjectID, ConfigurationSyncSettings syncSettings);
    }

    /// <summary>
    /// Logical steps for LDAP setup
    /// </summary>
    public enum LdapStep
    {
        /// <summary>
        /// Nothing is in progress
        /// </summary>
        Idle,

        /// <summary>
        /// Collecting information from Active Directory
        /// </summary>
        DataCollect,

        /// <summary>
        /// Importing data to UEM
        /// </summary>
        DataImport,

        /// <summary>
        /// Adjusting data in UEM
        /// </summary>
        Adjustment
    }

    /// <summary>
    /// Result of the execution
    /// </summary>
    public enum ExecutionResult
    {
        /// <summary>
        /// In progress
        /// </summary>
        InProgress,

        /// <summary>
        /// Successful result
        /// </summary>
        Successfull,
        
        /// <summary>
        /// Result finished with failure
        /// </summary>
        Failed
    }

}
