using System.ServiceModel;

namespace Valnonex.PushNotification.Contracts
{
    /// <summary>
    /// Sends push notifications to the mobile devices of users and role members; true when sent.
    /// </summary>
    [ServiceContract]
    public interface IPushNotificationService
    {
        [OperationContract]
        bool SendNotification(PushNotificationInfo notification);
    }
}
