/*
 * Declares a WCF service contract for tickets, reached over HTTP POST with JSON request bodies,
 * for creating an activity of a given ticket type, closing an incident and merging tickets.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using Valnonex.Contracts.ServiceManagement.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
    [ServiceContract]
    public interface ITicketService
    {
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid CreateActivity(TicketType activityType, TicketActivityInfo info);

        /// <summary>
        /// Only RequestFormat is set because the operation returns nothing; ticketTypeId defaults
        /// to null when the caller leaves it out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
        void Close(CloseIncidentInfo info, Guid? ticketTypeId = null);
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
        void Merge(MergeTicketsInfo info);
    }
}
