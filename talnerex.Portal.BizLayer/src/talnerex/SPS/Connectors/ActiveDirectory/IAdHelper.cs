using System;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.Connectors.ActiveDirectory
{
	/// <summary>
	/// Group membership changes in the directory of the given domain object; ADGroup uses the
	/// default AdHelper unless it is handed another one. usnChanged is the directory's update
	/// sequence number after the change.
	/// </summary>
	internal interface IAdHelper
	{
		bool AddMemberToGroup(SPSObject domainObject, Guid groupAdoId, Guid memberAdoId, out long usnChanged);

		bool RemoveMemberFromGroup(SPSObject domainObject, Guid groupAdoId, Guid memberAdoId, out long usnChanged);
	}
}
