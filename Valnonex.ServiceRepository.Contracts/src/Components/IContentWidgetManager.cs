/*
 * Loads and saves a role's content widget security settings, looked up by the role object Guid.
 */
using System;
using Valnonex.ServiceRepository.Contracts.DataContracts.Security;

namespace Valnonex.ServiceRepository.Contracts.Components
{
	public interface IContentWidgetManager
	{
		RoleContentWidgetsSecurity GetContentWidgetSecurity(Guid roleObjectID);
		void SaveContentWidgetSecurity(RoleContentWidgetsSecurity role);
	}
}
