using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.ServiceManager.BizLogic.Components.Notifications
{
    /// <summary>
    /// Non-generic variant for plain EmailInfo; its type is also the resource key used by
    /// GetPageString in every subclass.
    /// </summary>
    class MailNotification : MailNotification<EmailInfo>
    {
        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static MailNotification Instance
        {
            // Created once, on first access, by the nested class's static constructor.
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
            internal static MailNotification _instance;

            static SingletoneProvider()
            {
                _instance = new MailNotification();
            }
        }

        private MailNotification() { } //Disable Default Constructor
    }
}
