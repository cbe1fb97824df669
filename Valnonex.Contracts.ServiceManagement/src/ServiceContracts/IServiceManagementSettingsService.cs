/*
 * Declares one settings call that switches a combined ticket and service request flag.
 */
namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;

	public interface IServiceManagementSettingsService
	{
		void SetEnabledTicketAndServiceRequest(bool isEnabled);
	}
}
