using System;

namespace Valnonex.Web.UI.Controls.Journal
{
    /// <summary>One journal entry as a JournalEntryList shows it.</summary>
    public class JournalEntryItem
    {
        /// <summary>When the entry was written, in the user's local time; null when not stored.</summary>
        public DateTime? CreatedDate { get; set; }

        /// <summary>Name of the user who wrote the entry, HTML-encoded; empty without a creator.</summary>
        public string CreatorName { get; set; }

        /// <summary>The entry's text as stored (HTML).</summary>
        public string Body { get; set; }
    }
}
