using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Computer picked for a reinstall or recovery raised by a ticket. Passed on as it is.
    /// </summary>
    [DataContract]
    public class SelectComputerInfo
    {
    }
}
