using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// Changes to an existing journal entry.
    /// </summary>
    [DataContract]
    public class UpdateJournalEntryInfo
    {
    }
}
