/*
 * Declares the security reads of a connector: attribute deny rules with no user argument, and
 * read-dimension rules per user Guid, also as a dictionary keyed by Guid.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Query;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
  internal interface ISecurityQueryConnector : IConnectorBase
  {
    AttributeSecurityDenyRules QueryAttributeSecurity();
    ReadDimensionRules QueryReadDimensionRules(Guid userId);
    IDictionary<Guid, AccessTupel> QueryDimensionRulesNoCommonClass(Guid userId);
  }
}
