/*
 * Renders a list of items as a clickable drop-down menu and turns a click on an item into a
 * server-side ItemClick event. Items come either from code through Items or from data binding,
 * where each data item's Text, ItemValue and Selected properties become one menu item. The item
 * list and the current selection are kept in view state as one Triplet, so the order of
 * SaveViewState and LoadViewState must stay matched. On postback, the clicked item's ItemValue
 * comes back as the event argument and moves the selection to that item.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using talnerex.SPS.WebUI.Components.Logic;


namespace talnerex.Portal.UI.Controls
{
    [ToolboxData("<{0}:DropDownMenu runat=server></{0}:DropDownMenu>")]
    public class DropDownMenu : DataBoundControl, INamingContainer, IPostBackEventHandler
    {
        /// <summary>
        /// Created only when first read through Items, so view state tracking starts when the list
        /// starts.
        /// </summary>
        private DropDownMenuItemCollection _items;
        /// <summary>
        /// Set by data binding, by a postback click, or lazily by SelectedItem; RaisePostBackEvent
        /// uses its ItemValue to find the previously selected item in Items.
        /// </summary>
        private DropDownMenuItem _selectedItem;

        /// <summary>
        /// One static key shared by every instance; it picks this control's ItemClick handlers out
        /// of its own Events list.
        /// </summary>
        private static readonly object _itemClickEventKey = new object();

        private string _onItemClientClick = String.Empty;
        /// <summary>
        /// Name of a client function called with the clicked element; the postback runs only if it
        /// returns exactly true.
        /// </summary>
        public string OnItemClientClick
        {
            get { return _onItemClientClick; }
            set { _onItemClientClick = value; }

        }

        /// <summary>
        /// Starts tracking at once if the control already tracks view state, so items added later
        /// in the page cycle are saved.
        /// </summary>
        public DropDownMenuItemCollection Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new DropDownMenuItemCollection();
                    if (IsTrackingViewState)
                    {
                        _items.TrackViewState();
                    }
                }
                return _items;
            }
        }

        public DropDownMenuItem SelectedItem
        {
            get
            {
                if (_selectedItem == null)
                {
                    _selectedItem = new DropDownMenuItem();
                    if (IsTrackingViewState)
                    {
                        _selectedItem.TrackViewState();
                    }
                }
                return _selectedItem;
            }
        }

        public event EventHandler<DropDownMenuEventArgs> ItemClick
        {
            add
            {
                Events.AddHandler(_itemClickEventKey, value);
            }
            remove
            {
                Events.RemoveHandler(_itemClickEventKey, value);
            }
        }

        protected virtual void OnItemClick(DropDownMenuEventArgs e)
        {
            EventHandler<DropDownMenuEventArgs> itemClickHandler = (EventHandler<DropDownMenuEventArgs>)Events[_itemClickEventKey];
            if (itemClickHandler != null)
            {
                itemClickHandler(this, e);
            }
        }

        /// <summary>
        /// Reading SelectedItem here always creates a selection object, so the second slot of the
        /// Triplet is filled even when nothing was selected.
        /// </summary>
        protected override object SaveViewState()
        {
            object baseState = base.SaveViewState();
            object selectedItemState = SelectedItem.SaveViewState();
            object itemsState = Items.SaveViewState();
            return new Triplet(baseState, selectedItemState, itemsState);

        }

        /// <summary>
        /// Slots are read in the same order SaveViewState wrote them: base, selection, items.
        /// </summary>
        protected override void LoadViewState(object savedState)
        {
            if (savedState != null)
            {
                Triplet triplet = (Triplet)savedState;
                base.LoadViewState(triplet.First);
                SelectedItem.LoadViewState(triplet.Second);
                Items.LoadViewState(triplet.Third);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
			ScriptHelper.RegisterScriptFile("~/Portal/Controls/DropDownMenu.js");
            base.OnPreRender(e);
        }

        protected override void PerformDataBinding(IEnumerable dataSource)
        {
            base.PerformDataBinding(dataSource);
            if (dataSource != null)
            {
                foreach (object dataItem in dataSource)
                {
                    DropDownMenuItem ddmi = new DropDownMenuItem();
                    ddmi.Text = DataBinder.GetPropertyValue(dataItem, "Text", null);
                    ddmi.ItemValue = DataBinder.GetPropertyValue(dataItem, "ItemValue", null);
                    // bool.Parse throws unless the value reads as true or false, so every data
                    // item must supply a parsable Selected value.
                    ddmi.Selected = bool.Parse(DataBinder.GetPropertyValue(dataItem, "Selected", null));
                    Items.Add(ddmi);
                    // When several items are marked selected, the last one wins.
                    if (ddmi.Selected)
                    {
                        _selectedItem = ddmi;
                    }
                }
            }
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, this.Width.ToString());
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "dropDownMenu");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (DropDownMenuItem item in Items)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                // AddAttribute applies to the next RenderBeginTag, so these attributes end up on
                // the outer span opened below, not on the li.
                writer.AddAttribute(HtmlTextWriterAttribute.Value, item.ItemValue);
                writer.AddAttribute("onmouseover", "this.className = 'dropDownMenuItemHover';");
                writer.AddAttribute("onmouseout", "this.className = 'dropDownMenuItemStatic';");

                // The selected item gets no click handler, so clicking it causes no postback.
                if (!item.Selected)
                {
                    string postBackJS = String.Format("{0};", this.Page.ClientScript.GetPostBackEventReference(this, item.ItemValue));
                    // Stores the bare postback script before any client-side check is wrapped
                    // around it.
                    writer.AddAttribute("postbackJS", postBackJS);
                    if (!String.IsNullOrEmpty(OnItemClientClick))
                    {
                        // For example, "check" gives "if(check(this) == true){<postback call>;}".
                        postBackJS = String.Format("if({0}(this) == true){{{1}}}", OnItemClientClick, postBackJS);
                    }
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, postBackJS);
                }

                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, item.Selected ? "dropDownItemChecked" : "dropDownItem");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "dropDownItem");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "dropDownItemText");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);

                writer.Write(item.Text);
                
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();

            }
            writer.RenderEndTag();
        }

        /// <summary>
        /// eventArgument is the ItemValue rendered in the postback reference. If no item matches
        /// it, the selection stays as it was and ItemClick is still raised with no item set.
        /// </summary>
        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            DropDownMenuEventArgs eargs = new DropDownMenuEventArgs();

            DropDownMenuItem old = null;
            if (_selectedItem != null)
            {
                // The old item is looked up by value in Items, so it is the same object as the
                // list entry and clearing its Selected flag changes the list.
                old = Items.FindItem(_selectedItem.ItemValue);
            }

            DropDownMenuItem cur = Items.FindItem(eventArgument);

            if (cur != null)
            {
                if (old != null)
                {
                    old.Selected = false;
                }
                cur.Selected = true;
                _selectedItem = cur;

				eargs.Item = cur;
            }

            OnItemClick(eargs);
        }
    }
}
