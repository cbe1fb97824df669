// Stand-in for the platform's e-mail engine (stored e-mail descriptors, recipient resolution, mail
// server), which is not among these parts; no mail server is on these machines. A mail is not sent:
// the trace tells which one was dropped.
using System;
using System.Diagnostics;
using Valnonex.Email.Contracts.DataContracts;

namespace Valnonex.Email.Contracts.ServiceContracts
{
    public class EmailServiceStandIn : IEmailService
    {
        public void SendEmail(EmailDescriptorSendInfo descriptor)
        {
            if (descriptor == null)
                throw new ArgumentNullException(nameof(descriptor));
            Trace.TraceInformation("No mail server: e-mail of descriptor {0} from '{1}' not sent.", descriptor.DescriptorId, descriptor.From);
        }
    }
}
