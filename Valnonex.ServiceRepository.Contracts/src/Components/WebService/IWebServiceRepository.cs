/*
 * Contract for the web service registry. It lists all services, published Web API services and
 * published WCF services, and it reads and saves per-role service security. It reads Web API
 * services and operations by id, and refreshes Web API services, or a single assembly or service,
 * using a schema scripts path. It also maps a reflected MethodInfo to its operation and checks
 * whether an operation is allowed.
 */
using System;
using System.Reflection;
using Valnonex.ServiceRepository.Contracts.DataContracts.Security;

namespace Valnonex.ServiceRepository.Contracts.Components.WebService
{
	public interface IWebServiceRepository
    {
        string InstallationDirectory {get;set;}

	    WebServiceConfiguration[] GetServices();
        WebServiceConfiguration[] GetPublishedWebApiServices();
        WcfServiceConfiguration[] GetPublishedWcfServices();

	    RoleServicesSecurity GetRoleSecurity(Guid roleObjectID);
	    void SaveRoleSecurity(RoleServicesSecurity role);

	    WebServiceConfiguration GetWebApiService(Guid serviceObjectId);
	    WebApiOperation[] GetWebApiServiceOperations(Guid serviceObjectId);
	    WebApiOperation GetWebApiServiceOperation(Guid operationId);

	    void UpdateWebApiServices(string schemaScriptsPath);
        void UpdateWebApiServices(string assembly, string schemaScriptsPath);
        void UpdateWebApiService(string service, string schemaScriptsPath);

        WebApiOperation GetOperation(MethodInfo methodInfo);

	    bool IsOperationAllowed(WebApiOperation operation);
    }
}
