/*
 * WCF contract for per-role security, made of three pairs that load and save the services,
 * navigation or content widget settings for a role object id. The navigation and content widget
 * pairs match INavigationManager and IContentWidgetManager. The services pair matches the role
 * security members of IWebServiceRepository.
 */
using System;
using System.ServiceModel;
using Valnonex.ServiceRepository.Contracts.DataContracts.Security;

namespace Valnonex.ServiceRepository.Contracts.ServiceContracts
{
    [ServiceContract(Namespace = "http://valnonex.com/Services/ServiceRepository/v1")]
    public interface ISecurityService
    {
        [OperationContract]
        RoleServicesSecurity GetServicesSecurity(Guid roleObjectID);

        [OperationContract]
        void SaveServicesSecurity(RoleServicesSecurity role);

        [OperationContract]
        RoleNavigationSecurity GetNavigationSecurity(Guid roleObjectID);

        [OperationContract]
        void SaveNavigationSecurity(RoleNavigationSecurity role);

        [OperationContract]
        RoleContentWidgetsSecurity GetContentWidgetSecurity(Guid roleObjectID);

        [OperationContract]
        void SaveContentWidgetSecurity(RoleContentWidgetsSecurity role);
    }
}
