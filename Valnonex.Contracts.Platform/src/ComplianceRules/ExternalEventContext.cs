/*
 * Carries the CRID, object and type Guids of an external event.
 */
using System;

namespace Valnonex.Contracts.Platform.ComplianceRules
{
    public  class ExternalEventContext
    {
        public Guid CRID { get; set; }
        public Guid ObjectId {get;set;}
        public Guid TypeId { get; set; }
    }
}
