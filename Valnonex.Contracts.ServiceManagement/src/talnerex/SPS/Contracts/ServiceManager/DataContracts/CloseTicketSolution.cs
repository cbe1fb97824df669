using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Solution taken over from a KB article when tickets are closed. Nothing reads its members yet.
    /// </summary>
    [DataContract]
    public class CloseTicketSolution
    {
    }
}
