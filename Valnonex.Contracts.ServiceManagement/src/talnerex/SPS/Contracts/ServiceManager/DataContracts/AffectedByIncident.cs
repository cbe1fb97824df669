using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Asset and service affected by incidents, offered when they are closed. Nothing reads its members yet.
    /// </summary>
    [DataContract]
    public class AffectedByIncident
    {
    }
}
