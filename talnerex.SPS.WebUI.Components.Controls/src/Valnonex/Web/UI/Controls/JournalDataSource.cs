/*
 * Supplies a JournalEntryList with the journal entries of ObjectId through a single view.
 * ExecuteSelect reads the entries from JournalManager. When ConsiderArchivedData is set, it reads
 * them a second time inside an archive schema scope, merges both lists and sorts them by creation
 * date. The settings live in view state and default to an empty id and false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using talnerex.SPS.DataLayer.Schema;
using Valnonex.BizLogic.Common.Journal;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// Data source of a JournalEntryList: the journal entries (JournalObjectEntry) of the object
    /// ObjectId, oldest first; in portal mode only the entries visible in the portal. No object
    /// gives no entries. With ConsiderArchivedData the archived entries are read too.
    /// </summary>
    public class JournalDataSource : DataSourceControl
    {
        private const string DefaultViewName = "JournalEntries";

        public Guid ObjectId
        {
            get { return ViewState["ObjectId"] is Guid ? (Guid)ViewState["ObjectId"] : Guid.Empty; }
            set { ViewState["ObjectId"] = value; }
        }

        public bool IsPortalMode
        {
            get { return ViewState["IsPortalMode"] as bool? ?? false; }
            set { ViewState["IsPortalMode"] = value; }
        }

        public bool ConsiderArchivedData
        {
            get { return ViewState["ConsiderArchivedData"] as bool? ?? false; }
            set { ViewState["ConsiderArchivedData"] = value; }
        }

        protected override DataSourceView GetView(string viewName)
        {
            // The requested view name is ignored; every call builds a new view named
            // JournalEntries.
            return new JournalDataSourceView(this, DefaultViewName);
        }

        protected override ICollection GetViewNames()
        {
            return new[] { DefaultViewName };
        }

        private class JournalDataSourceView : DataSourceView
        {
            private readonly JournalDataSource _owner;

            public JournalDataSourceView(JournalDataSource owner, string viewName)
                : base(owner, viewName)
            {
                _owner = owner;
            }

            protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
            {
                // An empty object id gives an empty result without calling JournalManager.
                if (_owner.ObjectId == Guid.Empty)
                    return new JournalObjectEntry[0];
                var entries = new List<JournalObjectEntry>(JournalManager.GetObjectEntries(_owner.ObjectId, _owner.IsPortalMode, null));
                // Without archived data, the list keeps the order JournalManager returns.
                if (!_owner.ConsiderArchivedData)
                    return entries;
                // Only the read inside the using block runs in the archive context, and the scope
                // is disposed right after it.
                using (new SchemaContextScope(ArchiveContext.Archive))
                    entries.AddRange(JournalManager.GetObjectEntries(_owner.ObjectId, _owner.IsPortalMode, null));
                // Nullable.Compare puts entries without a date before all dated ones. List.Sort is
                // not stable, so entries with equal dates may change their order.
                entries.Sort((x, y) => Nullable.Compare(x.CreatedDate, y.CreatedDate));
                return entries;
            }
        }
    }
}
