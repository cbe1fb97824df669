/*
 * Serializes as a plain collection of ConnectorDiagnosisIssue items and adds no members to List.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector
{
    [CollectionDataContract]
    public class ConnectorDiagnosisIssueList : List<ConnectorDiagnosisIssue>
    {
    }
}
