/*
 * WCF contract for call handling that looks up a user by phone, builds incident URLs from an
 * optional user ID and phone, and records call journal entries.
 */
using System;
using System.ServiceModel;
using Valnonex.Contracts.ServiceManagement.DataContracts.CallTracker;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
  [ServiceContract]
  public interface ICallTrackerService
  {
    [OperationContract]
    UserInfo GetUserInfo(string phone);

    [OperationContract]
    string GetNewIncidentUrl(Guid? userID, string phone);

    [OperationContract]
    string GetIncidentListUrl(Guid? userID, string phone);

    [OperationContract]
    void AddJournalEntry(JournalInfo addEntryInfo);
  }
}
