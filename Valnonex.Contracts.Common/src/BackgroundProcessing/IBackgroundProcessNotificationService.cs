/*
 * A WCF service contract that exposes background-process notifications as POST endpoints. A
 * process is started either for one initiating user or for a list of allowed roles, and the start
 * call returns its Guid. Later status changes and deletion refer to the process by that Guid.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Valnonex.Contracts.Common.BackgroundProcessing
{
    [ServiceContract]
    public interface IBackgroundProcessNotificationService
    {
        /// <summary>
        /// The wrapped body style lets several parameters travel as named members of one request
        /// body, and cancellationUrl may be left out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "BackgroundProcessNotification/StartWithUserId",
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        Guid StartProcessWithUserId(
            string name,
            string statusDetails,
            Guid initiatorUserId,
            string cancellationUrl = null);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "BackgroundProcessNotification/StartWithAllowedRoles",
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        Guid StartProcessWithAllowedRoles(
            string name,
            string statusDetails,
            List<Guid> allowedRoles,
            string cancellationUrl = null);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "BackgroundProcessNotification/ChangeStatus",
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        void ChangeProcessStatus(Guid processId, string statusDetails, int percentageStatus);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "BackgroundProcessNotification/Delete",
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        void Delete(Guid processId);
    }
}
