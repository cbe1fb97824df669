using System;

namespace Valnonex.ServiceRepository.Contracts.Components.Hosting
{
	/// <summary>
	/// Discovery services exposed by service repository
	/// </summary>
	public interface IRepositoryDiscoveryServices
	{
		/// <summary>
		/// Returns the component info used for discovery. Interested parties can subscribe to
		/// Recalculate to learn when it is rebuilt.
		/// </summary>
		DiscoveryComponentInfo[] GetAllComponentInfoForDiscovery();

		void RecalculateDiscoveryInfo();

		/// <summary>
		/// Subscribers are told when discovery info is recalculated, so they can refresh any copies
		/// they hold.
		/// </summary>
		event EventHandler Recalculate;
	}
}
