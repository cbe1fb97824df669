using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.MasterData.DataContracts
{
    /// <summary>
    /// Request to reset the account linked to a ticket. Passed on as it is to the account service.
    /// </summary>
    [DataContract]
    public class ResetAccountInfo
    {
    }
}
