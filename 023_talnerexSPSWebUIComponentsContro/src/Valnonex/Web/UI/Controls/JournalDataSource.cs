using System;
using System.Collections;
using System.Web.UI;
using Valnonex.BizLogic.Common.Journal;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// Data source of a JournalEntryList: the journal entries (JournalObjectEntry) of the object
    /// ObjectId, oldest first; in portal mode only the entries visible in the portal. No object
    /// gives no entries. The journal store of this build keeps no archive, so ConsiderArchivedData
    /// finds no further entries.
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
                if (_owner.ObjectId == Guid.Empty)
                    return new JournalObjectEntry[0];
                return JournalManager.GetObjectEntries(_owner.ObjectId, _owner.IsPortalMode, null);
            }
        }
    }
}
