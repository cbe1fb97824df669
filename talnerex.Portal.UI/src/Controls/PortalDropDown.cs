/*
 * A drop-down list that, for IE above major version 6, wraps the real select in a styled table
 * showing the selected text and an arrow cell, then lays the select transparently over it.
 * OnPreRender sets the flag the render overrides read. It registers shared client functions once
 * per page and a per-control startup call that adds a setDisabled method. RenderBeginTag opens
 * four wrapper elements before the select and RenderEndTag closes them after it, so the two must
 * stay in step.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace talnerex.Portal.UI.Controls
{
    [DefaultProperty("Text"), ToolboxData("<{0}:PortalDropDown runat=server></{0}:PortalDropDown>")]
    public class PortalDropDown : DropDownList
    {
        /// <summary>
        /// Set in OnPreRender and read by both render overrides, which must agree on it to open and
        /// close the same wrapper tags.
        /// </summary>
        private bool _substituteApperance = false;

        /// <summary>
        /// Called to indicate that the control is in the process of preparing itself for rendering. 
        /// </summary>
        /// <param name="e">
        /// A System.EventArgs 
        /// that contains the event data. 
        /// </param>
        protected override void OnPreRender(EventArgs e)
        {
            // Substitute rendering is used only for requests that report the browser as IE with a
            // major version above 6.
            _substituteApperance = (Page.Request.Browser.MajorVersion > 6 && Page.Request.Browser.Browser == "IE");
            // The shared script block is registered once per page under this key, however many
            // drop-downs exist; all instances share the request, so they share the same flag.
            if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(PortalDropDown), "SetPortalDropDownDisabled"))
            {
                // Create method for set disabled state
                string setDisabledState = "function SetPortalDropDownDisabled(d){if(!d && d != false) d = true; this.disabled = d;";
                // Called with no argument, the function disables the element. In substitute mode
                // it also switches the class of the _container row, so the decorator follows the
                // disabled state.
                if (_substituteApperance) setDisabledState += "talnerex.DOM.getElement(this.id + '_container').className = (d) ? 'dropDownListDisabled' : 'dropDownListEnabled';";
                // DefinePortalDropDownDisabledMethod, appended after this, attaches setDisabled to
                // a single element, or to each entry when the lookup returns a collection.
                setDisabledState += "}\n\n";

                // Create script for change disabled state
                setDisabledState += @"function DefinePortalDropDownDisabledMethod(dropDownID){
                    var portalDropDowns = talnerex.DOM.getElement(dropDownID);
                    if (portalDropDowns != null){
                        if(portalDropDowns.tagName != null)
                        {
                            portalDropDowns.setDisabled = SetPortalDropDownDisabled;
                        }
                        else if (portalDropDowns.length != null && portalDropDowns.length > 0)
                        {
                            for (i = 0; i < portalDropDowns.length; i++){
                                portalDropDowns[i].setDisabled = SetPortalDropDownDisabled;
                            }
                        }
                    } 
                }";

                // Register both methods
                Page.ClientScript.RegisterClientScriptBlock(typeof(PortalDropDown), "SetPortalDropDownDisabled", setDisabledState, true);
            }

            // Register method for set new dropdown (by id)  
            Page.ClientScript.RegisterStartupScript(typeof(PortalDropDown), "DefineDisabledMethod" + ClientID, 
                                                    string.Format("DefinePortalDropDownDisabledMethod('{0}');", ClientID), true);
            
            // The startup call registered above is keyed by ClientID, so each instance attaches
            // setDisabled to its own select.
            base.OnPreRender(e);
        }

        /// <summary>
        /// Render control stylized.
        /// </summary>
        /// <param name="writer">HtmlTextWriter object</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            if (_substituteApperance)
            {
                // The default size is 100% wide and 20px high; Height is reused below for the
                // overlay offset.
                if (Width.IsEmpty) Width = Unit.Percentage(100);
                if (Height.IsEmpty) Height = Unit.Pixel(20);

                writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                writer.AddStyleAttribute("table-layout","fixed");
                // The opening order is table, tr and td here, then a div further down;
                // RenderEndTag closes these four after the select.
                writer.RenderBeginTag(HtmlTextWriterTag.Table);

                writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                writer.RenderBeginTag(HtmlTextWriterTag.Td);

                // Render an inline decorator table for the box that contains the text and the down-arrow
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString());
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, Height.ToString());
                writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "dropDownList");
                // An inner decorator table is drawn in place of the native control's look.
                writer.RenderBeginTag(HtmlTextWriterTag.Table);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, (Enabled) ? "dropDownListEnabled" : "dropDownListDisabled");
                // The _container id marks the row that the client setDisabled function restyles.
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_container");
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "dropDownListText");
                // The _text id marks the cell that the onchange script below updates.
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_text");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                ListItem selectedItem = this.SelectedItem;
                if (selectedItem != null && !string.IsNullOrEmpty(selectedItem.Text))
                {
                  writer.Write(selectedItem.Text);
                }
                else
                {
                  // A non-breaking space keeps a text node in the cell, which the onchange script
                  // reads through firstChild.
                  writer.Write("&nbsp;");
                }
                writer.RenderEndTag();  // Text cell

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "dropDownListImage");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.RenderEndTag();  // Image cell

                writer.RenderEndTag(); // Drop-Down-List container table row
                writer.RenderEndTag(); // Container table

                // Render an inline nobr container
                writer.AddStyleAttribute(HtmlTextWriterStyle.Position, "relative");
                // A negative top equal to Height, e.g. '-20px' for the default, lifts the div over
                // the decorator just drawn.
                writer.AddStyleAttribute(HtmlTextWriterStyle.Top, "-" + Height.ToString());
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                // Render the real drop down list (but invisible)
                writer.AddStyleAttribute(HtmlTextWriterStyle.ZIndex, "5");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Position, "absolute");
                // Absolute positioning, a z-index of 5 and an IE opacity filter of 0 leave the
                // real select invisible but on top, so clicks reach it.
                writer.AddStyleAttribute(HtmlTextWriterStyle.Filter, "alpha(opacity=0)");

                // we must check the change eventlistener. We have to do it client side with javascript
                string onChangeAttribute = Attributes["onchange"];
                // Any existing onchange script is kept and runs first, separated by a semicolon.
                onChangeAttribute = (String.IsNullOrEmpty(onChangeAttribute)) ? String.Empty : onChangeAttribute + ";";
                // After a change, the _text cell shows the newly selected option's text.
                onChangeAttribute += "talnerex.DOM.getElement(this.id + '_text').firstChild.nodeValue = this.options[this.selectedIndex].text";
                Attributes["onchange"] = onChangeAttribute;

                // Check disabled state
                string onPropertyChangeAttribute = Attributes["onpropertychange"];
                onPropertyChangeAttribute = String.Format("{0};if(event.propertyName == 'disabled') {1}_container.className = 'dropDownListEnabled' ;", 
                                                            onPropertyChangeAttribute, ClientID);
                Attributes["onpropertychange"] = onPropertyChangeAttribute;
            }

            // The base writes the select start tag with the Attributes just changed.
            base.RenderBeginTag(writer);
        }

        /// <summary>
        /// Render end tag for stylized control
        /// </summary>
        /// <param name="writer">HtmlTextWriter object</param>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
            base.RenderEndTag(writer);

            if (_substituteApperance)
            {
                // Closes the div, td, tr and outer table, in reverse of the order they were opened
                // in RenderBeginTag.
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
        }
    }
}
