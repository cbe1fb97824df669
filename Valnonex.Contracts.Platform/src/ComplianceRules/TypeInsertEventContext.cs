/*
 * Carries the object, type and user Guids of an insert event, plus the blocked type Guids.
 */
using System;

namespace Valnonex.Contracts.Platform.ComplianceRules
{
    public class TypeInsertEventContext
    {
        public Guid ObjectId { get; set; }
        public Guid TypeId { get; set; }
        public Guid UserId { get; set; }
        public Guid[] BlockedTypeIds { get; set; }
    }
}
