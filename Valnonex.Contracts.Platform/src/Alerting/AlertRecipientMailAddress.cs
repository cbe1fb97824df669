/*
 * Alert recipient addressed by a plain mail address string; the parameterless constructor leaves
 * the address null and Kind at its default.
 */
using talnerex.SPS.Contracts.Alerting;

namespace Valnonex.Contracts.Platform.Alerting
{
    public class AlertRecipientMailAddress : AlertRecipient
    {

        public AlertRecipientMailAddress() { }

        public AlertRecipientMailAddress(string address, ReceptionKind kind, int lcid = 0)
        {
            MailAddress = address;
            Kind = kind;
        }

        public string MailAddress { get; set; }
    }
}
