using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Common.DataContracts
{
    /// <summary>
    /// Result of checking whether an action (e.g. an account reset) may run on an object. Nothing
    /// reads its members yet.
    /// </summary>
    [DataContract]
    public class CheckValidateItemInfo
    {
    }
}
