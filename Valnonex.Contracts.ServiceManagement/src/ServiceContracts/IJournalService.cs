/*
 * Declares journal calls on an object: a paged list driven by start and count, adding an entry
 * that returns its Guid, updating an entry, and a bulk insert driven by an id and a where
 * expression.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using Valnonex.Contracts.Platform.Data;

	public interface IJournalService
	{
		JournalEntryInfo[] GetJournalList(Guid objectId, bool allowedInPortal, int start, int count,
			string objectLinkTemplate, int timeOffset);

		Guid AddJournalEntry(AddJournalEntryInfo entryInfo);

		void UpdateJournalEntry(JournalEntryInfo entryInfo);
		void InsertMultipleEntries(AddJournalEntryInfo info, Guid ddID, string whereExpression);
	}
}
