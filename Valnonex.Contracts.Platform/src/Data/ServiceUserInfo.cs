using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// User info returned by the user info and object services.
    /// </summary>
    [DataContract]
    public class ServiceUserInfo
    {
    }
}
