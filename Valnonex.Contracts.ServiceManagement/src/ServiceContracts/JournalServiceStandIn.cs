// Stand-in for the platform's journal service (the journal entries of tickets and other objects), which
// is not among these parts; the web-services application's start hands it to the Web API plug-in (007).
// No journal is kept here: an object has no entries, and adding or changing entries is refused.
using System;
using Valnonex.Contracts.Platform.Data;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	public class JournalServiceStandIn : IJournalService
	{
		public JournalEntryInfo[] GetJournalList(Guid objectId, bool allowedInPortal, int start, int count,
			string objectLinkTemplate, int timeOffset)
		{
			return new JournalEntryInfo[0];
		}

		public Guid AddJournalEntry(AddJournalEntryInfo entryInfo) => throw Refused();

		public void UpdateJournalEntry(JournalEntryInfo entryInfo) => throw Refused();

		public void InsertMultipleEntries(AddJournalEntryInfo info, Guid ddID, string whereExpression) => throw Refused();

		private static Exception Refused() => new InvalidOperationException("No journal service is connected: journal entries cannot be written.");
	}
}
