using Valnonex.ServiceRepository.Contracts.DataContracts;
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using Valnonex.ServiceRepository.Contracts.Faults;
using Valnonex.Workflows.Contracts.Models;

namespace Valnonex.ServiceRepository.Contracts.ServiceContracts
{
    /// <summary>
    /// Only members marked OperationContract are exposed; GetXaml, GetLastVersionId and
    /// ClearXamlCache are in-process only.
    /// </summary>
    // The operations under XAML_COMPONENT_DATA_CONTRACTS (not defined) name data contracts that exist in no part.
    [ServiceContract(Namespace = "http://valnonex.com/Services/ServiceRepository/v1")]
    public interface IXamlComponentService
    {
#if XAML_COMPONENT_DATA_CONTRACTS
        [OperationContract]
        XamlComponentVersionInfo[] GetVersions(Guid componentId);
#endif

        [OperationContract]
        void ReleaseCurrentVersions(Guid[] componentsId);

        [OperationContract]
        void UndoReleaseCurrentVersions(Guid[] componentsId);

        /// <summary>
        /// Declared faults are the only typed errors clients can catch; a new fault type needs a
        /// FaultContract here too.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(VersionInInvalidStateFault))]
        void ReleaseVersion(Guid componentId, Guid versionId);

        [OperationContract]
        void UndoReleaseVersion(Guid componentId, Guid versionId);

        [OperationContract]
        void DeleteVersion(Guid componentId, Guid versionId);

#if XAML_COMPONENT_DATA_CONTRACTS
        [OperationContract]
        XamlComponentVersionInfo GetLatestVersion(Guid componentId);

        [OperationContract]
        XamlComponentVersionInfo GetSpecificVersion(Guid componentId, Guid versionId);
#endif

        [OperationContract]
        void RevertToVersion(Guid componentId, Guid targetVersionId);

        [OperationContract]
        [FaultContract(typeof(InvalidComponentTypeFault))]
        Guid Create(CreateXamlComponentInfo component);

        /// <summary>
        /// Check-out can fail because another user holds the lock or the component state forbids
        /// it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ComponentLockedFault))]
        [FaultContract(typeof(ComponentInInvalidStateFault))]
        void CheckOut(Guid componentId);

        [OperationContract]
        void CheckIn(Guid componentId, string comment);

#if XAML_COMPONENT_DATA_CONTRACTS
        /// <summary>
        /// SaveChanges declares the same lock fault as CheckOut, so saving depends on the caller's
        /// lock.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ComponentLockedFault))]
        void SaveChanges(UpdateXamlComponentInfo component);
#endif

        /// <summary>
        /// forceUndo is passed through as given; its meaning is set by the implementation.
        /// </summary>
        [OperationContract]
        void UndoChanges(Guid componentId, bool forceUndo);

#if XAML_COMPONENT_DATA_CONTRACTS
        /// <summary>
        /// The search type name is spelled as it stands and forms part of the contract; renaming it
        /// changes the wire name.
        /// </summary>
        [OperationContract]
        XamlComponentInfo[] GetComponents(ComponentSearchCreteria searchCreteria);

        [OperationContract]
        [FaultContract(typeof(ComponentNotFoundFault))]
        XamlComponentInfo GetComponent(Guid componentId);
#endif

        /// <summary>
        /// Takes an array of components but returns a single Guid.
        /// </summary>
        [OperationContract]
        Guid Register(RegisterXamlComponentInfo[] component);

        [OperationContract]
        [FaultContract(typeof(ComponentLockedFault))]
        [FaultContract(typeof(VersionInInvalidStateFault))]
        void RegisterVersion(RegisterXamlComponentVersionInfo versionInfo);

        /// <summary>
        /// GetContent takes a component id, while GetVersionContent takes a version id, not a
        /// component id.
        /// </summary>
        [OperationContract]
        string GetContent(Guid componentId);

        [OperationContract]
        string GetVersionContent(Guid versionId);

        /// <summary>
        /// This method is asynchronous and returns as soon as an activation is scheduled.
        /// </summary>
        /// <param name="componentId">ID of the component which has to be activated</param>
        [OperationContract]
        [FaultContract(typeof(ComponentInInvalidStateFault))]
        void Activate(Guid componentId);

        /// <summary>
        /// Deactivate declares the same state fault as Activate.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ComponentInInvalidStateFault))]
        void Deactivate(Guid componentId);

#if XAML_COMPONENT_DATA_CONTRACTS
        [OperationContract]
        XamlComponentPendingChangeInfo[] GetPendingChanges();

        [OperationContract]
        XamlComponentPendingChangeInfo GetComponentPendingChanges(Guid componentId);
#endif

        /// <summary>
        /// Delete and DeleteWithoutValidation share a signature; the difference is only in the
        /// implementation.
        /// </summary>
        [OperationContract]
        void Delete(Guid objectId);

        [OperationContract]
        void DeleteWithoutValidation(Guid objectId);

        [OperationContract]
        Guid[] GetSystemWorkflows(Guid[] objectIds);

        [OperationContract]
        bool HasComponent(Guid componentId);

        [OperationContract]
        ImageInfo[] GetWorkflowImages();

#if XAML_COMPONENT_DATA_CONTRACTS
        [OperationContract]
        WorkflowIntegrationContext[] GetIntegrationContexts();

        [OperationContract]
        WorkflowVisualStepLocalizedResourceSet GetVisualGroupLocalization(Guid componentId);

        [OperationContract]
        void UpdateVisualGroupLocalization(Guid componentId, WorkflowVisualStepLocalizedResourceSet visualGroupLocalizedResourceSet);
#endif

        [OperationContract]
        XamlComponentVersionLocalizedResource[] GetComponentLocalizedStrings(Guid componentId);

        [OperationContract]
        XamlComponentVersionLocalizedResource[] GetComponentVersionLocalizedStrings(Guid componentVersionId);

#if XAML_COMPONENT_DATA_CONTRACTS
        [OperationContract]
        XamlComponentVersionLocalizedResourceSet GetPendingChangesLocalizedStrings(Guid componentId);

        [OperationContract]
        void UpdatePendingChangesLocalizedStrings(Guid componentId, XamlComponentVersionLocalizedResourceSet localizedResources);

        /// <summary>
        /// Single-key reads and updates use the same set type as the bulk calls, so one key's
        /// values travel in a whole set.
        /// </summary>
        [OperationContract]
        XamlComponentVersionLocalizedResourceSet GetPendingChangesLocalizedString(Guid componentId, string key);

        [OperationContract]
        void UpdatePendingChangesLocalizedString(Guid componentId, string key, XamlComponentVersionLocalizedResourceSet singleLocalizedResources);

        [OperationContract]
        WorkflowArgumentDescriptor[] GetComponentArguments(Guid componentId);
#endif

        [OperationContract]
        Guid[] GetComponentDependencies(Guid componentId);

        [OperationContract]
        Guid[] GetComponentDependedAssemblies(Guid componentId);

#if XAML_COMPONENT_DATA_CONTRACTS
        /// <summary>
        /// Culture lookups take LCIDs as Int32 values; each call filters by a different source.
        /// </summary>
        [OperationContract]
        SupportedCultureInfo[] GetMailCultureInfos(Int32[] lcids);

        [OperationContract]
        SupportedCultureInfo[] GetPortalCultureInfos(Int32[] lcids);

        [OperationContract]
        SupportedCultureInfo[] GetSupportedCultureInfos(Int32[] lcids);
#endif

        /// <summary>
        /// No OperationContract, so this is not exposed over the service.
        /// </summary>
        string GetXaml(string name, Int32 majorVersion, Int32 minorVersion);

        /// <summary>
        /// Credentials are sent as parameters, so client and network credentials must be
        /// serializable over the binding.
        /// </summary>
        [OperationContract]
        Guid StartWorkflow(String workflowName, String serverName, ClientCredentials clientCredential, NetworkCredential networkCredential, WorkflowArgument[] arguments, ObjectReference[] relatedObjects);

        /// <summary>
        /// Explicit Name values keep the wire names fixed; Suspend, Cancel and Terminate share
        /// names with IWorkflowInstanceService, so both must not be hosted as one contract.
        /// </summary>
        [OperationContract(Name = "ResumeWorkflow")]
        void ResumeWorkflow(String workflowName, String serverName, ClientCredentials clientCredential, NetworkCredential networkCredential, Guid instanceId, String bookmarkName, Object inputValue);

        [OperationContract(Name = "Suspend")]
        void Suspend(String workflowName, Guid instanceId, String reason);

        [OperationContract(Name = "Unsuspend")]
        void Unsuspend(String workflowName, Guid instanceId);

        [OperationContract(Name = "Cancel")]
        void Cancel(String workflowName, Guid instanceId);

        [OperationContract(Name = "Terminate")]
        void Terminate(String workflowName, Guid instanceId, String reason);

#if XAML_COMPONENT_DATA_CONTRACTS
        /// <summary>
        /// Compatibility is checked by the workflow object id, not a version id.
        /// </summary>
        [OperationContract]
        XamlComponentWorkerCompatibility CheckCompatibility(Guid workflowObjectId);
#endif

        Guid GetLastVersionId(string componentName);

        void ClearXamlCache();
    }
}
