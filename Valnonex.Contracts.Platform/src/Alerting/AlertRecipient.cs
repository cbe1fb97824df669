/*
 * Abstract base of the alert recipient types; it carries only the ReceptionKind that each
 * subclass's constructor sets.
 */
using talnerex.SPS.Contracts.Alerting;

namespace Valnonex.Contracts.Platform.Alerting
{
    public abstract class AlertRecipient
    {
        public ReceptionKind Kind { get; set; }
    }
}
