/*
 * WCF contract for binary components and their assemblies. It searches for components or fetches
 * them by id, registers new ones, and lists assemblies with their unregistered activity types. It
 * also lists binary file versions, activates, deactivates and deletes components, and lists the
 * allowed assembly names.
 */
using System;
using System.ServiceModel;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.Faults;

namespace Valnonex.ServiceRepository.Contracts.ServiceContracts
{
	/// <summary>
	/// Binary assembly discovery contract for client and library registration
	/// </summary>
	[ServiceContract(Namespace = "http://valnonex.com/Services/ServiceRepository/v1")]
	public interface IBinaryComponentService
	{
		#region Contract

		[OperationContract]
		BinaryComponentInfo[] GetComponents(ComponentSearchCreteria searchCreteria);

		[OperationContract]
		BinaryComponentInfo[] GetComponentsByIds(Guid[] ids);

		[OperationContract]
		RepositoryAssemblyInfo[] GetRepositoryAssemblyInfo(Guid[] ids);

		[OperationContract]
		BinaryComponentInfo GetComponent(Guid componentId);

		/// <summary>
		/// Takes an array, so one call can register several components.
		/// </summary>
		[OperationContract]
		void Register(RegisterBinaryComponentInfo[] component);

        [OperationContract]
        RepositoryAssemblyInfo[] GetAssemblies();

		[OperationContract]
		string[] GetAssemblyNotRegisteredActivityTypes(Guid assemblyId);

        [OperationContract]
        FileVersion[] GetBinaryComponents();

        /// <summary>
        /// This is the only operation here that declares a typed fault, so clients can catch
        /// ComponentInInvalidStateFault only from Activate.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ComponentInInvalidStateFault))]
        void Activate(Guid componentId);

		[OperationContract]
		void Deactivate(Guid componentId);

		[OperationContract]
		void Delete(Guid objectId);

		[OperationContract]
		bool HasComponent(Guid componentId);

		[OperationContract]
		AssemblyInfo[] GetAllowedAssemblyNames();

		#endregion
	}
}
