/*
 * Alert recipient that targets a single user by Guid, with the reception kind set through the
 * shared base property.
 */
using System;
using talnerex.SPS.Contracts.Alerting;

namespace Valnonex.Contracts.Platform.Alerting
{
    public class AlertRecipientUser : AlertRecipient
    {
        public AlertRecipientUser() { }

        public AlertRecipientUser(Guid userId, ReceptionKind kind)
        {
            UserId = userId;
            Kind = kind;
        }

        public Guid UserId { get; set; }
    }
}
