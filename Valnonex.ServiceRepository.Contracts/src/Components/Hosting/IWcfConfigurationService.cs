using System.Collections.Generic;
using System.ServiceModel.Configuration;

namespace Valnonex.ServiceRepository.Contracts.Components.Hosting
{
	/// <summary>
	/// Service description provider for WCF service
	/// </summary>
	public interface IWcfConfigurationService
	{
		/// <summary>
		/// Returns a WCF ServiceElement from configuration for one service type name.
		/// GetAllServicesConfiguration returns every entry.
		/// </summary>
		ServiceElement GetServiceConfiguration(string serviceType);

		IEnumerable<ServiceElement> GetAllServicesConfiguration();
	}
}
