/*
 * Declares incident operations that mix WCF web endpoints with in-process calls. Only Close,
 * CreateIncident, Rate, Reopen and Withdraw with info objects are exposed. Their loose-parameter
 * overloads, merging, comments, account and computer actions, and mobile device actions stay
 * interface-only. The device action methods each take an incident id and a device id and return a
 * boolean.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using talnerex.SPS.Contracts.Connectors.AirWatch;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using Valnonex.Contracts.ServiceManagement.DataContracts;
	using talnerex.SPS.Contracts.MasterData.DataContracts;

	[ServiceContract]
	public  interface ISvmIncidentService
	{
		void MergeIncidents(MergeTicketsInfo info);

		void Close(Guid[] incidentIds, IncidentCloseInfo info);

		/// <summary>
		/// Exposing only this overload keeps the WCF operation name Close unique, while the Guid
		/// array overload above stays out of the contract.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
		void Close(IncidentCloseInfo info);

		void CreateIncidentFromSSP(IncidentInfo info);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		Guid CreateIncident(IncidentInfo info);

		void Rate(Guid incidentId, int rate, string comments);

		/// <summary>
		/// Rate, Reopen and Withdraw use PUT rather than POST, so clients must send that verb.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "PUT", RequestFormat = WebMessageFormat.Json)]
		void Rate(RatingInfo info);

		[OperationContract]
		[WebInvoke(Method = "PUT", RequestFormat = WebMessageFormat.Json)]
		void Reopen(ReopenTicketInfo info);

		void Withdraw(Guid incidentId, string reasons, bool journalEntryVisibleInPortal);

		[OperationContract]
		[WebInvoke(Method = "PUT", RequestFormat = WebMessageFormat.Json)]
		void Withdraw(WithdrawIncidentInfo info);

		bool ClearPasscode(Guid incidentObjectId, Guid mobileDeviceId); //AIRWATCH
		bool FullWipe(Guid incidentObjectId, Guid mobileDeviceId); //AIRWATCH
		bool CorporateWipe(Guid incidentObjectId, Guid mobileDeviceId); //AIRWATCH
		bool LockDevice(Guid incidentObjectId, Guid mobileDeviceId); //AIRWATCH
		bool SendMessage(Guid incidentObjectId, Guid mobileDeviceId, string messageText); //AIRWATCH
		bool RetrieveCurrentInfo(Guid incidentObjectId, Guid mobileDeviceId);
		bool LocateDeviceOnMap(Guid incidentObjectId, Guid mobileDeviceId); //AIRWATCH
		MobileDeviceInfo GetMobileDeviceByIncident(Guid incidentObjectId);
		/// <summary>
		/// Takes the action as a MobileDeviceManagementAction value rather than having one method
		/// per action. It also takes an optional message text, flags for which device data provider
		/// is in use, and the connector configuration id and password.
		/// </summary>
		bool SetMobileDeviceActivity(Guid incidentObjectId, Guid mobileDeviceId,
			MobileDeviceManagementAction activity, string messageText,
			bool airWatchDataProviderIsUsed, bool silverbackDataProviderIsUsed,
			Guid connectorConfigurationId, string connectorPassword);

		void AddComment(Guid incidentObjectId, string comment, bool visibleInPortal);
		Guid GetAccountForObject(string objectType, Guid objectId);
		bool IsResetActionEnabled(Guid accountId);
		void ResetAccount(ResetAccountInfo data);
		SelectComputerInfo GetReinstallSelectComputerInfo(Guid ticketObjectId);
		void ReinstallComputer(ReinstallComputerInfo data);
		SelectComputerInfo GetRecoverSelectedComputerInfo(Guid ticketObjectId);
		RecoverComputerImageInfo GetBackupImages(Guid computerID);
		void RecoverComputer(RecoverComputerInfo data);
	}
}
