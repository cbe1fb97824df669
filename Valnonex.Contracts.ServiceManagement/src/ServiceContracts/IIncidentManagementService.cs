/*
 * Declares in-process incident operations, grouped around user details and filters, service
 * repair, object lookup by fragment, account-reset checks, computer reinstall and image recovery,
 * merge checks and dependency lookup, all keyed by Guid identifiers.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;
	using talnerex.SPS.Contracts.ServiceManager.DataContracts;
	using talnerex.SPS.Contracts.Common.DataContracts;

	/// <summary>
	/// Not a ServiceContract, so it is used only in-process.
	/// </summary>
	public interface IIncidentManagementService
	{
		UserDetails GetUserDetails(Guid userId);
		FilterItem[] GetIncidentFilterStatuses();
		IncidentFilters GetFilters(Guid userId); // base method declaration added for dependency client
		IncidentFilters GetReportFilters(Guid userId, bool allAssets, Guid[] affectedUserIDs);
		string GetUsersFilter();
		Guid RepairService(Guid incidentId);
		Guid GetObjectId(Guid fragmentId, string fragmentName);
		CheckValidateItemInfo CheckResetAccount(Guid objectId, string type);
		SelectComputerInfo GetReinstallSelectComputerInfo(Guid ticketObjectId);
		void ReinstallComputer(ReinstallComputerInfo data);
		/// <summary>
		/// Takes several ids at once and returns one flag for the whole set.
		/// </summary>
		bool IsAlreadyMerged(Guid[] ids);
		SelectComputerInfo GetRecoverSelectedComputerInfo(Guid ticketObjectId);
		/// <summary>
		/// Takes a computer object id, while the two select-computer lookups take a ticket object
		/// id.
		/// </summary>
		RecoverComputerImageInfo GetBackupImages(Guid computerObjectID);
		void RecoverComputer(RecoverComputerInfo data);
		DependencyInfo[] GetDependencies(Guid objID);
	}
}
