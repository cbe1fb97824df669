using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// Journal entry to add to an object.
    /// </summary>
    [DataContract]
    public class AddJournalEntryInfo
    {
    }
}
