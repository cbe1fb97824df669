using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Request to reinstall a computer from a ticket. Passed on as it is.
    /// </summary>
    [DataContract]
    public class ReinstallComputerInfo
    {
    }
}
