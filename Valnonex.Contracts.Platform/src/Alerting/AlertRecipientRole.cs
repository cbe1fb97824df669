/*
 * Alert recipient that targets a role by Guid and stores a locale id, which is 0 when the
 * constructor's lcid argument is omitted.
 */
using System;
using talnerex.SPS.Contracts.Alerting;

namespace Valnonex.Contracts.Platform.Alerting
{
    public class AlertRecipientRole : AlertRecipient
    {
        public AlertRecipientRole() { }

        public AlertRecipientRole(Guid roleId, ReceptionKind kind, int lcid = 0)
        {
            RoleId = roleId;
            Kind = kind;
            LCID = lcid;

        }

        public Guid RoleId { get; set; }

        public int LCID { get; set; }
    }
}
