/*
 * Reuses every category field unchanged, under a separate export contract type.
 */
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ExportRepositoryCategoryInfo : RepositoryCategory
    {
    }
}
