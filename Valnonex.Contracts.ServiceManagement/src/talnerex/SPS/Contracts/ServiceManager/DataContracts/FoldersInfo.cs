using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Folders of a mailbox being validated for the email robot. Nothing reads its members yet.
    /// </summary>
    [DataContract]
    public class FoldersInfo
    {
    }
}
