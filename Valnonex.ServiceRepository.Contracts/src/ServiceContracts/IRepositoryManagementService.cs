/*
 * WCF contract for repository categories: list, get, create, update, delete, and check whether an
 * id exists. CreateCategory returns a Guid. It sets no namespace, so WCF uses its default
 * namespace.
 */
using System;
using System.ServiceModel;
using Valnonex.ServiceRepository.Contracts.DataContracts;

namespace Valnonex.ServiceRepository.Contracts.ServiceContracts
{
    [ServiceContract]
    public interface IRepositoryManagementService
    {
        [OperationContract]
        RepositoryCategory[] GetCategories();

        [OperationContract]
        RepositoryCategory GetCategory(Guid categoryId);

        [OperationContract]
        Guid CreateCategory(RepositoryCategory category);

        [OperationContract]
        void UpdateCategory(RepositoryCategory category);

        [OperationContract]
        void DeleteCategory(Guid categoryId);

        [OperationContract]
        bool HasCategory(Guid categoryId);
    }
}
