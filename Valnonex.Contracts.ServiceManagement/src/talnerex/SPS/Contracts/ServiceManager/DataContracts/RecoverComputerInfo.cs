using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Request to recover a computer from a backup image. Passed on as it is.
    /// </summary>
    [DataContract]
    public class RecoverComputerInfo
    {
    }
}
