using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Backup images of a computer that can be recovered. Passed on as it is.
    /// </summary>
    [DataContract]
    public class RecoverComputerImageInfo
    {
    }
}
