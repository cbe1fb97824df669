using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Close data for incidents closed through the close helper. Nothing reads its members yet.
    /// </summary>
    [DataContract]
    public class CloseActivityInfo
    {
    }
}
