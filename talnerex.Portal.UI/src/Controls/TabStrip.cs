/*
 * Renders a one-row table of tabs. A click is first checked by a client-side TabStrip object and,
 * if that returns true, posts back with the tab's index. OnLoad registers TabStrip.js and a
 * startup script that creates a global variable named by the server ID, with optional OnTabClick
 * wiring. The Items collection is kept in view state, so the selection persists.
 * RaisePostBackEvent selects the clicked index and raises TabChanged.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// TabStrip control
    /// </summary>
    [ToolboxData("<{0}:TabStrip runat=server></{0}:TabStrip>")]
    public class TabStrip : WebControl, IPostBackEventHandler
    {
        /// <summary>
        /// TabStrip items collection
        /// </summary>
        public virtual TabStripItemCollection Items
        {
            get
            {
                // The collection is created on first read and stored in view state under the
                // control ID plus '_Items', so the ID must be set before use and stay the same
                // between requests.
                if (ViewState[ID + "_Items"] == null)
                {
                    ViewState[ID + "_Items"] = new TabStripItemCollection();
                }

                return (TabStripItemCollection)ViewState[ID + "_Items"];
            }
        }

        public string OnTabClick
        {
            get 
            {
                // A script expression that is assigned as the client object's OnTabClick; it is
                // null when unset.
                return (string)ViewState["OnTabClick"]; 
            }
            set 
            { 
                ViewState["OnTabClick"] = value; 
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get 
            { 
                // The control's own tag is a table; RenderBeginTag adds class and spacing
                // attributes to it.
                return HtmlTextWriterTag.Table; 
            }
        }

        /// <summary>
        /// OnLoad
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // Registered in OnLoad, so the scripts are in place on every request, including
            // postbacks.
            RegisterScripts();

            base.OnLoad(e);
        }

        /// <summary>
        /// Event TabChanged
        /// </summary>
        public event TabEventHandler TabChanged;

        // Register client script
        private void RegisterScripts()
        {
            PageHelper.RegisterClientScriptInclude(Page, ResolveUrl("~/Portal/Controls/TabStrip.js"));

            // The server ID becomes a global script variable name, so it must be a valid
            // identifier. For example, ID 'tabs' gives 'var tabs = new talnerex.TabStrip(...)',
            // with the ClientID as the argument.
            string strScript = string.Format("var {0} = new talnerex.TabStrip('{1}');",
                                                                 ID,
                                                                 ClientID
                                                                 );

            if (!String.IsNullOrEmpty(OnTabClick))
            {
                strScript += string.Format("{0}.OnTabClick = {1};",
                                                ID,
                                                OnTabClick);
            }

            // Keyed by ClientID, so each instance registers its own startup script.
            PageHelper.RegisterStartupJS(Page, String.Format("TabStrip_{0}", ClientID), strScript);
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // Attributes added before base.RenderBeginTag attach to the table tag it writes.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "tabStripTable");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            
            base.RenderBeginTag(writer);
        }

        /// <summary>
        /// Render control's content
        /// </summary>
        /// <param name="writer"></param>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            // index counts the items in order and is the postback argument, so it must match the
            // item's position in Items.
            int index = 0;

            // Begin tag Tr
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);

            // -- Left cell
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "tabStripLeftCell");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);

            // Top left span
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "tabStripLeftCellTopSpan");            
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();  // Span

            writer.RenderEndTag();  // Left cell

            // -- Center cell
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "tabStripCenterCell");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "tabStripDiv");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            string cssClass;
            foreach(TabStripItem item in Items)
            {
                // Only the Selected flag picks the class.
                cssClass = (item.Selected) ? "selectedItem" : "item";

                // The text is escaped on the server and unescaped in script, so quotes cannot
                // break the single-quoted literal. The postback runs only if tabClick returns
                // true; for example, the third tab's argument is '2'.
                string onClick = string.Format("if({0}.tabClick(this, '{1}', unescape('{2}'))==true){{ {3} }}; ",
                                                                                        ID,
                                                                                        item.Key,
                                                                                        Microsoft.JScript.GlobalObject.escape(item.Text),
                                                                                        Page.ClientScript.GetPostBackEventReference(this, index.ToString())
                                                                                        );
                writer.AddAttribute("onclick", onClick);
                // The Key is also rendered as an attribute on the item span.
                writer.AddAttribute("Key", item.Key);
                
                writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
                
                // Begin tag Span
                writer.RenderBeginTag(HtmlTextWriterTag.Span);

                // Begin tag A
                writer.RenderBeginTag(HtmlTextWriterTag.A);

                // Begin span tag
                writer.RenderBeginTag(HtmlTextWriterTag.Span);

                writer.Write(item.Text);

                writer.RenderEndTag();  // Span
                writer.RenderEndTag();  // A
                writer.RenderEndTag();  // End Span

                index++;
            }

            writer.RenderEndTag();  // End Div
            writer.RenderEndTag();  // End center cell

            // -- Right cell
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "tabStripRightCell");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);

            // Top right span
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "tabStripRightCellTopSpan");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();  // Span

            writer.RenderEndTag();  // Right cell

            // End tag Tr
            writer.RenderEndTag();
        }

        /// <summary>
        /// Called when a tab is clicked
        /// </summary>
        /// <param name="eventArgument">index of the clicked tab</param>
        public void RaisePostBackEvent(string eventArgument)
        {
            // The argument is the index written by RenderContents.
            int itemIndex = ConvertHelper.ParseInt(eventArgument);

            // SelectItem clears every item's flag and sets the one at itemIndex; an out-of-range
            // index throws before TabChanged is raised.
            Items.SelectItem(itemIndex);

            if (TabChanged != null)
            {
                // Raised only when a handler is attached; it receives the newly selected item.
                TabChanged(this, new TabChangedEventArgs(Items[itemIndex]));
            }
        }
    }
}
