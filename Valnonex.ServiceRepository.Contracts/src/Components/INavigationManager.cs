/*
 * Loads and saves a role's navigation security settings, looked up by the role object Guid.
 */
using System;
using Valnonex.ServiceRepository.Contracts.DataContracts.Security;

namespace Valnonex.ServiceRepository.Contracts.Components
{
    public interface INavigationManager
    {
        RoleNavigationSecurity GetNavigationSecurity(Guid roleObjectID);
        void SaveNavigationSecurity(RoleNavigationSecurity role);
    }
}
