/*
 * Renders a row of choice items as nested spans, and clicking an unselected item posts back with
 * that item's Tag as the argument. The Items list is kept in control state, registered in OnInit,
 * so the selection survives postbacks while view state is forced off. On postback,
 * RaisePostBackEvent selects the items whose Tag matches, clears the others and raises
 * ItemSelected. CreateChildControls builds the markup from each item's Selected flag, with edge
 * classes on the first and last items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.Controls
{

    /// <summary>
    /// Interactiv button with two (or more) states
    /// </summary>
    /// <example>
    /// &lt;portal:PortalChoiceButton ID="ChoiceButton" runat="server"&gt;<br />
    ///		&lt;Items&gt;<br />
    ///			&lt;portal:PortalChoiceItem Tag="Item1" TextResourceId="ChoiceButton-Item1-Text" Selected="true" /&gt;<br />
    ///			&lt;portal:PortalChoiceItem Tag="Item2" TextResourceId="ChoiceButton-Item2-Text" /&gt;<br />
    ///		&lt;Items&gt;<br />
    ///	&lt;/portal:PortalChoiceButton&gt;<br />
    /// </example>
    public class PortalChoiceButton : Control, INamingContainer, IPostBackEventHandler
    {
        /// <summary>
        /// Items collection
        /// </summary>
        public List<PortalChoiceItem> Items { get; set; }

        /// <summary>
        /// View state is always disabled, items are kept in control state
        /// </summary>
        public override bool EnableViewState
        {
            // Returning false overrides any setting from markup, so Items relies on control state
            // alone.
            get { return false; }
        }

        #region Event ItemSelected
        private static readonly object _itemSelectedEventKey = new object();

        /// <summary>
        /// Occurs when item is selected
        /// </summary>
        public event EventHandler<PortalChoiceButtonItemSelectedEventArgs> ItemSelected
        {
            add { Events.AddHandler(_itemSelectedEventKey, value); }
            remove { Events.RemoveHandler(_itemSelectedEventKey, value); }
        }

        /// <summary>
        ///  Raise event ItemSelected
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnItemSelected(PortalChoiceButtonItemSelectedEventArgs e)
        {
            // Handlers are stored in the Events list under a shared static key; with none
            // attached, nothing happens.
            EventHandler<PortalChoiceButtonItemSelectedEventArgs> handler = (EventHandler<PortalChoiceButtonItemSelectedEventArgs>)Events[_itemSelectedEventKey];
            if (handler != null) { handler(this, e); }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public PortalChoiceButton()
        {
            Items = new List<PortalChoiceItem>();
        }

        #region Overrides
        /// <summary>
        /// The registration must happen during init; without it, SaveControlState and
        /// LoadControlState are not called and the selection is lost on postback.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // we must define RequiresControlState
            Page.RegisterRequiresControlState(this);

            base.OnInit(e);
        }

        protected override object SaveControlState()
        {
            // The whole Items list is the saved state, so the items it holds must be serializable
            // for control state.
            return Items;
        }

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                // On postback the saved list replaces the one built from markup; with no saved
                // state, the markup items stay.
                Items = (List<PortalChoiceItem>)savedState;
            }
        }

        protected override void CreateChildControls()
        {
            // Layout: an outer span of class choiceButton holds a left edge span, then the items
            // with a splitter span between each pair, then a right edge span.
            HtmlGenericControl choiceButtonCtrl = new HtmlGenericControl("span");
            choiceButtonCtrl.Attributes.Add("class", "choiceButton");
            
            HtmlGenericControl spanCtrl = new HtmlGenericControl("span");
            choiceButtonCtrl.Controls.Add(spanCtrl);

            int i = 1;
            // These two flags pick the edge span classes after the loop.
            bool firstSelected = false;
            bool lastSelected = false;
            foreach (PortalChoiceItem item in Items)
            {
                if (i > 1)
                {
                    // Create splitter
                    HtmlGenericControl spanSplitterCtrl = new HtmlGenericControl("span");
                    spanSplitterCtrl.Attributes.Add("class", "splitter");
                    choiceButtonCtrl.Controls.Add(spanSplitterCtrl);
                }

                // Create item
                HtmlGenericControl itemCtrl = new HtmlGenericControl("span");

                // Define class
                List<string> itemCtrlClassList = new List<string>() { "choiceItem" };
                // Example with three items and the second one selected: the classes are
                // 'choiceItem firstItem', 'choiceItem' and 'choiceItem lastItem', and middle items
                // get no edge class. A single item only takes the first branch, so lastSelected
                // stays false and the right span keeps the class rightSpan.
                if (i == 1)
                {
                    itemCtrlClassList.Add(item.Selected ? "firstItemActive" : "firstItem");
                    firstSelected = item.Selected;
                }
                else if (i != 1 && i == this.Items.Count)
                {
                    itemCtrlClassList.Add(item.Selected ? "lastItemActive" : "lastItem");
                    lastSelected = item.Selected;
                }
                itemCtrl.Attributes.Add("class", string.Join(" ", itemCtrlClassList.ToArray()));

                // Text is looked up from TextResourceId only when Text is empty, and it is written
                // back to the item so later builds reuse it.
                if (string.IsNullOrEmpty(item.Text) && !string.IsNullOrEmpty(item.TextResourceId))
                {
                    item.Text = GetPageString(item.TextResourceId);
                }
                itemCtrl.InnerText = item.Text;

                // The selected item gets no click handler, so choosing it again causes no
                // postback.
                if (!item.Selected)
                {
                    itemCtrl.Attributes.Add("onclick", Page.ClientScript.GetPostBackEventReference(this, item.Tag));
                }

                // Add item
                choiceButtonCtrl.Controls.Add(itemCtrl);
                i++;
            }

            HtmlGenericControl endSpanCtrl = new HtmlGenericControl("span");
            choiceButtonCtrl.Controls.Add(endSpanCtrl);            
            
            spanCtrl.Attributes.Add("class", firstSelected ? "leftSpanActive" : "leftSpan");
            endSpanCtrl.Attributes.Add("class", lastSelected ? "rightSpanActive" : "rightSpan");
            
            this.Controls.Add(choiceButtonCtrl);

            base.CreateChildControls();
        }
        #endregion

        /// <summary>
        /// Return value from resource for specific key.
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>string from resource</returns>
        protected string GetPageString(string key)
        {
            // Looks the key up through GRM, using this control's type.
            return GRM.GetString(typeof(PortalChoiceButton), key);
        }

        /// <summary>
        /// Change state
        /// </summary>
        /// <param name="eventArgument"></param>
        public void RaisePostBackEvent(string eventArgument)
        {
            PortalChoiceButtonItemSelectedEventArgs selectedEventArgs = new PortalChoiceButtonItemSelectedEventArgs();

            Items.ForEach(item =>
                {
                    // Each Tag is compared with the argument using invariant-culture comparison,
                    // and items whose Tag differs are deselected. If several items share the Tag,
                    // all of them are selected and the last one becomes SelectedItem; if none
                    // match, all are cleared and SelectedItem is left unset.
                    bool selected = String.Compare(item.Tag, eventArgument, StringComparison.InvariantCulture) == 0;
                    item.Selected = selected;
                    if (selected)  
                    {
                        selectedEventArgs.SelectedItem = item;
                    }
                }
            );

            // Raised in every case, including when no item matched.
            OnItemSelected(selectedEventArgs);
        }
    }
}
