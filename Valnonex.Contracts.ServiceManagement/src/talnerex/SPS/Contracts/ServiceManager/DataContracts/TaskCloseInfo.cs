using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Close data of a task.
    /// </summary>
    [DataContract]
    public class TaskCloseInfo : TicketCloseInfo
    {
    }
}
