/*
 * Renders journal entries as nested divs, one per entry, each with a header and a body. OnLoad
 * marks the control as needing data binding, so the data-bound base binds it before rendering on
 * every request. PerformDataBinding then rebuilds Items from the source's JournalObjectEntry
 * objects, turning each into a JournalEntryItem with a local date and a creator name.
 * RenderContents writes only what Items holds.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Web.UI.Controls.Journal;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// Lists journal entries (bound to a JournalDataSource through DataSourceID): for each entry its
    /// local date and its writer as header, its text below. It binds on every request, so Items
    /// holds the entries shown when DataBound is raised.
    /// </summary>
    public class JournalEntryList : DataBoundControl
    {
        private const string UserClassName = "SPSUserClassBase";

        private readonly Collection<JournalEntryItem> _items = new Collection<JournalEntryItem>();

        public Collection<JournalEntryItem> Items
        {
            get { return _items; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RequiresDataBinding = true;
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            base.PerformDataBinding(data);
            // Items is cleared before filling so that a second bind in one request does not double
            // the entries. Data items that are not a JournalObjectEntry are skipped.
            _items.Clear();
            if (data == null)
                return;
            foreach (object dataItem in data)
            {
                var entry = dataItem as JournalObjectEntry;
                if (entry != null)
                    _items.Add(CreateItem(entry));
            }
        }

        private static JournalEntryItem CreateItem(JournalObjectEntry entry)
        {
            string creatorName = string.Empty;
            // A missing or empty creator leaves the name empty, which later drops both the name
            // and its dash from the header.
            if (entry.Creator.HasValue && entry.Creator.Value != Guid.Empty)
            {
                // The user class id is looked up by name once for each entry that has a creator.
                // The name comes from that class's display expression for the creator's id.
                Guid userClassId = SPSDataEngineSchemaReader.ClassGetIDFromName(UserClassName);
                creatorName = new DisplayExpressionGetter(Guid.Empty, userClassId, entry.Creator.Value, true).GetObjectName(true);
            }
            // The stored date is taken as UTC and converted to the user's local time; a missing
            // date stays null.
            return new JournalEntryItem
            {
                CreatedDate = entry.CreatedDate.HasValue ? entry.CreatedDate.Value.UTCtoLocalTime() : (DateTime?)null,
                CreatorName = creatorName,
                Body = entry.Body
            };
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            // The default class is added only when no CssClass is set, because the base writes
            // CssClass itself.
            if (string.IsNullOrEmpty(CssClass))
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "JournalEntryList");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (JournalEntryItem item in _items)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "JournalEntry");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "JournalEntryHeader");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                if (item.CreatedDate.HasValue)
                    writer.Write(HttpUtility.HtmlEncode(item.CreatedDate.Value.ToString("g")));
                // A date with a creator gives "<date> - <name>", a creator alone gives just the
                // name, and neither leaves the header empty.
                if (!string.IsNullOrEmpty(item.CreatorName))
                    writer.Write((item.CreatedDate.HasValue ? " - " : string.Empty) + item.CreatorName);
                writer.RenderEndTag();

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "JournalEntryBody");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.Write(item.Body);
                writer.RenderEndTag();

                writer.RenderEndTag();
            }
        }
    }
}
