using System.ServiceModel;
using Valnonex.Email.Contracts.DataContracts;

namespace Valnonex.Email.Contracts.ServiceContracts
{
    /// <summary>
    /// The e-mail service: builds an e-mail from a descriptor and sends it.
    /// </summary>
    [ServiceContract]
    public interface IEmailService
    {
        [OperationContract]
        void SendEmail(EmailDescriptorSendInfo descriptor);
    }
}
