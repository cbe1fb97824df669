/*
 * WCF contract to publish everything, selected workflows, selected assemblies or all assemblies.
 */
using System;
using System.ServiceModel;
using Valnonex.ServiceRepository.Contracts.Faults;

namespace Valnonex.ServiceRepository.Contracts.ServiceContracts
{
    [ServiceContract(Namespace = "http://valnonex.com/Services/ServiceRepository/v1")]
    public interface IRepositoryPublishService
    {
        #region Contract

        /// <summary>
        /// Every publish operation declares RepositoryPublishFault, so clients can catch one typed
        /// fault type for all of them.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(RepositoryPublishFault))]
        void PublishAll();

        /// <summary>
        /// Returns an int, unlike the other publish operations, which return nothing.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(RepositoryPublishFault))]
        int PublishWorkflows(Guid[] componentIds);

        [OperationContract]
        [FaultContract(typeof(RepositoryPublishFault))]
        void PublishAssemblies(Guid[] assemblyIds);

        [OperationContract]
        [FaultContract(typeof(RepositoryPublishFault))]
        void PublishAllAssemblies();

        #endregion
    }
}
