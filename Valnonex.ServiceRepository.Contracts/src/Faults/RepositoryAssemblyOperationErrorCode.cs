/*
 * Data contract error codes for assembly operations: a wrong file, or an assembly id not found.
 */
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    [DataContract]
    public enum RepositoryAssemblyOperationErrorCode
    {
        [EnumMember]
        WrongFile,
        [EnumMember]
        AssemblyIdNotFound
    }
}
