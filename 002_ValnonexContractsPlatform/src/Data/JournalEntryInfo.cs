using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// Journal entry of an object as listed by the services.
    /// </summary>
    [DataContract]
    public class JournalEntryInfo
    {
    }
}
