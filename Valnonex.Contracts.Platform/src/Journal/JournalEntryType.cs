namespace Valnonex.Contracts.Platform.Journal
{
	/// <summary>
	/// Entry types (JournalEntry.EntryType, the journal's ActivityAction) of entries the portal writes
	/// itself. They lie above the activity actions and the service desk's own entry types (100-103).
	/// </summary>
	public enum JournalEntryType
	{
		/// <summary>Files were attached to the object.</summary>
		AttachmentsUploaded = 104
	}
}
