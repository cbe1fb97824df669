/*
 * Data contract for one problem found while checking a connector, tied to the connector object,
 * the configuration form object and one attribute name, with a message.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector
{
    [DataContract]
    public class ConnectorDiagnosisIssue
    {
        /// <summary>
        /// Chains to the empty parameterless constructor, then copies all four arguments in
        /// unchanged, nulls included.
        /// </summary>
        public ConnectorDiagnosisIssue(Guid connectorObjectId, Guid configurationFormObjectId, string attributeName, string message)
            : this()
        {
            ConnectorObjectId = connectorObjectId;
            ConfigurationFormObjectId = configurationFormObjectId;
            AttributeName = attributeName;
            Message = message;
        }

        public ConnectorDiagnosisIssue()
        {
        }

        [DataMember]
        public Guid ConnectorObjectId { get; set; }

        [DataMember]
        public Guid ConfigurationFormObjectId { get; set; }

        [DataMember]
        public string AttributeName { get; set; }

        [DataMember]
        public string Message { get; set; }

    }
}
