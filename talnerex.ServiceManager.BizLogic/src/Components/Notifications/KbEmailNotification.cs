using Valnonex.Email.Contracts.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.ServiceManager.BizLogic.Components.Notifications
{
    /// <summary>
    /// Sends email with a reference to a knowledge base article.
    /// </summary>
    public class KbEmailNotification : MailNotification<KbEmailInfo>
    {
        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static KbEmailNotification Instance
        {
            // Same lazy singleton as the other notifications; created once on first access.
            get
            {
                //not need of internal lock in singleton, as .NET provide that itself
                return SingletoneProvider._instance;
            }
        }

        /// <summary>
        /// Inner class for singleton instanciation.
        /// </summary>

        class SingletoneProvider
        {
            internal static KbEmailNotification _instance;

            static SingletoneProvider()
            {
                _instance = new KbEmailNotification();
            }
        }

        private KbEmailNotification() { } //Disable Default Constructor

        /// <summary>
        /// The article id is passed only when a portal link is wanted, and the email template is
        /// expected to build the link from it.
        /// </summary>
        protected override void OnBeforeSendViaEmailEngine(EmailDescriptorSendInfo descriptor, KbEmailInfo emailInfo)
        {
            if (emailInfo.AddLinkToPortal)
            {
                descriptor.Parameters.Add("Article", emailInfo.KbObjId);
            }
        }
    }
}
