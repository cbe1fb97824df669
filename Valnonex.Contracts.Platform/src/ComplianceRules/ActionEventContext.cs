/*
 * Carries the context, action and selected object Guids of an action event.
 */
using System;

namespace Valnonex.Contracts.Platform.ComplianceRules
{
    public class ActionEventContext
    {
        public Guid ContextId { get; set; }
        public Guid ActionId { get; set; }
        public Guid[] SelectedObjects { get; set; }
    }
}
