namespace Valnonex.Contracts.Platform.Journal
{
	/// <summary>
	/// Entry types (JournalEntry.EntryType) of the journal entries a portal form writes for an activity.
	/// AttachmentCreated is the entry a file attached to the ticket gets (parameter "attachments": the
	/// file name); it is the same entry as JournalEntryType.AttachmentsUploaded, which the ticket's
	/// details page writes for an upload.
	/// </summary>
	public enum ActivitiJournalType
	{
		AttachmentCreated = (int)JournalEntryType.AttachmentsUploaded
	}
}
