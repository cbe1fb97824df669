using Valnonex.Services.Description.Contracts.Operation;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Valnonex.Contracts.Platform.Connector
{
    /// <summary>
    /// Generic connector service.
    /// </summary>
    [ServiceContract(Namespace = "http://valnonex.com/Services/GenericConnector/v1")]
    public interface IGenericConnectorService      
    {
        /// <summary>
        /// Activate connector.
        /// </summary>
        /// <param name="connectorObjId">Connector object id.</param>
        /// <returns>Activate connector result.</returns>
        [OperationContract]
        GenericConnectorServiceActionResult ActivateConnector(Guid connectorObjId);

        /// <summary>
        /// Activate connector configuration.
        /// </summary>
        /// <param name="connectorConfigurationObjId">Connector configuration object id.</param>
        /// <returns>Activate connector configuration result.</returns>
        [OperationContract]
        GenericConnectorServiceActionResult ActivateConnectorConfiguration(Guid connectorConfigurationObjId);

        /// <summary>
        /// Activate connector.
        /// </summary>
        /// <param name="connectorObjId">Connector object id.</param>
        /// <param name="instances">Connector configuration object ids.</param>
        /// <returns>Activate connector result.</returns>
        [OperationContract]
        GenericConnectorServiceActionResult ActivateConnectorEx(Guid connectorObjId, out List<Guid> instances);

        /// <summary>
        /// Activate connector configuration.
        /// </summary>
        /// <param name="connectorConfigurationObjId">Connector configuration object ids.</param>
        /// <param name="instances">Connector configuration object ids.</param>
        /// <returns>Activate connector configuration result.</returns>
        [OperationContract]
        GenericConnectorServiceActionResult ActivateConnectorConfigurationEx(Guid connectorConfigurationObjId, out List<Guid> instances);

        /// <summary>
        /// Enable connector.
        /// </summary>
        /// <param name="connectorObjId">Connector object id.</param>
        /// <returns>Enable connector result.</returns>
        [OperationContract]
        GenericConnectorServiceActionResult Enable(Guid connectorObjId);

        /// <summary>
        /// Disable connector.
        /// </summary>
        /// <param name="connectorObjId">Connector object id.</param>
        /// <returns>Disable connector result.</returns>
        [OperationContract]
        GenericConnectorServiceActionResult Disable(Guid connectorObjId);

        /// <summary>
        /// Report status of connector.
        /// </summary>
        /// <param name="connectorConfigurationObjId">Connector Configuration object id.</param>
        /// <param name="result">Operation result.</param>
        [OperationContract]
        void ReportStatus(Guid connectorConfigurationObjId, ConnectorResultInfo result);
        
        /// <summary>
        /// Stopping of the current import.
        /// </summary>
        /// <param name="connectorObjId">Connector configuration id.</param>
        [OperationContract]
        void StopCurrentImport(Guid connectorObjId);
        
        /// <summary>
        /// Get operation description.
        /// </summary>
        /// <param name="operationId">Opeartion id.</param>
        /// <returns>Description of the operation</returns>
        [OperationContract]
        OperationDescriptionProxy GetOperationDescription(Guid operationId);
    }

    /// <summary>
    /// Enums containing the results of the operations defined in the generic connector service contract.
    /// </summary>
    public enum GenericConnectorServiceActionResult
    {
        /// <summary>
        /// Unknown result - an error occured.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Operation was done successfully.
        /// </summary>
        Success = 1,

        /// <summary>
        /// The connector configuration no license.
        /// </summary>
        NotLicenced = 2,
    }
}
