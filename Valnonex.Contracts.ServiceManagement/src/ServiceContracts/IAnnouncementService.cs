/*
 * WCF announcement contract exposed over HTTP with JSON. GetCurrentAnnouncements reads through GET
 * with a query-string filter, while listing, creation and updates go through POST. Delete is also
 * mapped to GET.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
  [ServiceContract]
  public interface IAnnouncementService
  {
    /// <summary>
    /// UriTemplate binds the f query parameter to additionalFilter, so Announcements?f=abc passes
    /// "abc".
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "Announcements?f={additionalFilter}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
    Announcement[] GetCurrentAnnouncements(string additionalFilter);

    /// <summary>
    /// POST bodies are JSON, and with the default bare style the single info object is the body.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    AnnouncementInfo[] GetAnnouncements(GetAnnouncementsInfo info);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    Guid Create(CreateAnnouncementInfo info);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    void Update(UpdateAnnouncementInfo info);

    /// <summary>
    /// With no UriTemplate, WebGet takes objectId as a query-string value of the same name.
    /// </summary>
    [OperationContract]
    [WebGet(ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
    void Delete(Guid objectId);
  }
}
