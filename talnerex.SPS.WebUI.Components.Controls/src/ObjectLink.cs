using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public enum ObjectLinkDisplayMode
    {
        /// <summary>The link opens the objects' dialogs on their first tab.</summary>
        Default,
        /// <summary>The link opens each object's dialog on the tab its item names (CurrentTab).</summary>
        Custom
    }

    [Serializable]
    public class ObjectLinkItemCollection : List<ObjectLinkItem>
    {
        public ObjectLinkItem Add(Guid objectId, Guid typeId)
        {
            var item = new ObjectLinkItem(objectId, typeId);
            Add(item);
            return item;
        }

        public void Add(IEnumerable<Guid> objectIds, Guid typeId)
        {
            foreach (Guid objectId in objectIds)
                Add(objectId, typeId);
        }

        public bool Contains(Guid objectId, Guid typeId)
        {
            return this.Any(i => i.ObjectId == objectId && i.TypeId == typeId);
        }

        public IEnumerable<Guid> ObjectIds
        {
            get { return this.Select(i => i.ObjectId); }
        }
    }

    /// <summary>
    /// A link (Text) that opens the dialogs of the selected objects (OpenObjectDialog on the client); rendered
    /// as plain text when it holds no object. The objects are kept in the view state.
    /// </summary>
    public class ObjectLink : WebControl
    {
        public ObjectLink()
            : base(HtmlTextWriterTag.A)
        {
        }

        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public ObjectLinkDisplayMode DisplayMode
        {
            get { return (ObjectLinkDisplayMode)(ViewState["DisplayMode"] ?? ObjectLinkDisplayMode.Default); }
            set { ViewState["DisplayMode"] = value; }
        }

        /// <summary>Whether the number of objects follows the text, as "Text (n)".</summary>
        public bool ShowObjectsCount
        {
            get { return (bool)(ViewState["ShowObjectsCount"] ?? false); }
            set { ViewState["ShowObjectsCount"] = value; }
        }

        public ObjectLinkItemCollection SelectedObjects
        {
            get
            {
                var items = (ObjectLinkItemCollection)ViewState["SelectedObjects"];
                if (items == null)
                    ViewState["SelectedObjects"] = items = new ObjectLinkItemCollection();
                return items;
            }
        }

        /// <summary>The client call that opens the objects: ids, type ids and (Custom mode) tabs, each comma separated.</summary>
        public string GetClientClick()
        {
            ObjectLinkItem[] items = SelectedObjects.Where(i => i.ObjectId != Guid.Empty).ToArray();
            if (items.Length == 0)
                return null;
            string tabs = DisplayMode == ObjectLinkDisplayMode.Custom ? string.Join(",", items.Select(i => i.CurrentTab ?? string.Empty)) : string.Empty;
            return string.Format("OpenObjectDialog('{0}','{1}','{2}')",
                string.Join(",", items.Select(i => i.ObjectId)), string.Join(",", items.Select(i => i.TypeId)), HttpUtility.JavaScriptStringEncode(tabs));
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            string click = GetClientClick();
            if (click != null)
                writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:" + click);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write(Text);
            if (ShowObjectsCount && SelectedObjects.Count > 0)
                writer.Write(" ({0})", SelectedObjects.Count);
        }
    }
}
