/*
 * Server control that wraps a client-side rich text editor hosted in an iframe, which loads
 * HtmlEditorForm.aspx. The current HTML lives in view state as Value. On render it is written into
 * a hidden input named after the control ID. On postback, OnLoad reads that input back, normalizes
 * it and raises TextChanged. OnPreRender registers the shared client script and one
 * DescriptionEditor object for this instance. It then either builds the iframe markup or, when a
 * DescriptionTextBox is present, sets up that text box instead. In print view only the HTML itself
 * is rendered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.JScript;
using Valnonex.Common.Html;
using Valnonex.Web.UI.Controls.Utility;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public class HtmlEditor: WebControl
    {
        private static readonly Type _thisType = typeof(HtmlEditor);

        private bool _displayHtmlControlIndicator = true;
        /// <summary>
        /// Matches each "&lt;img" opening without regard to case. FixHtml uses it.
        /// </summary>
        private static readonly Regex _matchExp = new Regex("(<img)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public event EventHandler TextChanged;

        public HtmlEditor()
            : base()
        { }

        protected TextBox DescriptionTextBox;
        protected LiteralControl HtmlFrameContainer;

        public bool ReadOnly
        {
            get
            {
                return ViewState.GetValueOrDefault<bool>("ReadOnly", false);
            }

            set
            {
                // Returning early on an unchanged value avoids rebuilding the markup. Without a
                // text box, InitHtmlFrameContainer(false) only refreshes the iframe markup so its
                // ReadOnly query value matches; it adds no controls.
                if (ReadOnly == value)
                    return;
                ViewState["ReadOnly"] = value;

                if (DescriptionTextBox == null)
                    InitHtmlFrameContainer(false);
                else
                    DescriptionTextBox.ReadOnly = value;

            }
        }

        public bool IsHtmlMode
        {
            // Always reports HTML mode, and assignments are ignored.
            get { return true; }
            set { }
        }

        public bool TabStripDisplay
        {
            get
            {
                return ViewState.GetValueOrDefault<bool>("TabStripDisplay", false);
            }
            set
            {
                ViewState["TabStripDisplay"] = value;
            }
        }

        public virtual string Value
        {
            // Sanitizing happens on each read, not on write. View state holds the posted HTML as
            // it came, while callers, including PlainText, Html and Render, get the HtmlSanitizer
            // output.
            get { return HtmlSanitizer.SanitizeHtml(ViewState.GetValueOrDefault("Value", string.Empty)); }
            set { ViewState["Value"] = value; }
        }
        
        public bool DisplayHtmlControlIndicator
        {
            get { return _displayHtmlControlIndicator; }
            set { _displayHtmlControlIndicator = value; }
        }

        public Guid ObjectID
        {
            get { return ViewState.GetValueOrDefault("ObjectID", Guid.Empty); }
            set { ViewState["ObjectID"] = value; }
        }

        public Guid ObjectTypeID
        {
            get { return ViewState.GetValueOrDefault("ObjectTypeID", Guid.Empty); }
            set { ViewState["ObjectTypeID"] = value; }
        }

        public string PlainText
        {
            get
            {
                return HtmlConverter.ConvertHtmlToPlainText(Value);
            }
        }

        public string Html
        {
            get
            {
                return Value;
            }
        }

        string _containerCssClass = "HtmlEditorContainer";
        public string ContainerCssClass
        {
            get { return _containerCssClass; }
            set { _containerCssClass = value; }
        }

        string _containerHtmlModeCssClass = "HtmlEditorHtmlModeContainer";
        public string ContainerHtmlModeCssClass
        {
            get { return _containerHtmlModeCssClass; }
            set { _containerHtmlModeCssClass = value; }
        }

        protected virtual bool DisplayLocalizationButton
        {
            get
            {
                return false;
            }
        }

        string HiddenHtmlControlName
        {
            get
            {
                // Name of the hidden input that carries the HTML between client and server. Render
                // creates the input under this name and OnLoad reads the posted form field with
                // the same name, so the two must stay in step.
                return this.ID + "HiddenHtmlControl";
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            if (!ReadOnly)
            {
                if (Page.IsPostBack)
                {
                    string postedValue = Page.Request.Form[HiddenHtmlControlName];
                    // A null field means nothing was posted, but an empty string is a real change.
                    // The comparison is against the sanitized Value, so posted HTML that differs
                    // only in what sanitizing removes still counts as a change.
                    if (postedValue != null && postedValue != Value)
                    {//postedValue can be empty
                        postedValue = HtmlConverter.AdjustAnchorsWithBlankTarget(postedValue);
                        // Each carriage return and line feed becomes a space. For example,
                        // "a\r\nb" becomes "a  b" with two spaces.
                        postedValue = postedValue.Replace("\r", " ").Replace("\n", " ");
                        OnValueChanged(postedValue);
                    }
                }
            }
            base.OnLoad(e);
        }

        protected virtual string AdditionalAttributes
        {
            get { return string.Empty; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            var containerHtmlModeCssClass = ContainerHtmlModeCssClass;
            // Checks Contains first so the class is appended only once across repeated prerenders.
            if (!this.CssClass.Contains(containerHtmlModeCssClass))
                this.CssClass = this.CssClass + " " + containerHtmlModeCssClass;

            if (!Page.ClientScript.IsClientScriptIncludeRegistered("DescriptionEditorLibrary"))
            {
                ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/HtmlEditor/HtmlEditor.js");
                // The top-window resize hook is registered only for an editable editor, and only
                // when the include check above passes.
                if (!ReadOnly)
                {
                    Page.ClientScript.RegisterClientScriptBlock(_thisType, "OnTopWindowResizeHandler",
                        "$(top).resize(function() { OnTopWindowResizeHandler(); });", true);
                }
            }
            
            // Each control ID gets one script block that declares a global JavaScript variable
            // named after the ID, so the ID must be a valid JavaScript identifier and unique on
            // the page. The error texts are escaped on the server and unescaped on the client so
            // that quotes in them do not end the string literal.
            Page.ClientScript.RegisterClientScriptBlock(_thisType, "DescriptorEditor" + this.ID,
                string.Format(
                "var {0} = new DescriptionEditor('{0}', {1}, '{2}', '{3}', '{4}');\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t{0}.errImageTooLarge = unescape('{5}'); {0}.errActiveXNotInstalled = unescape('{6}');",
                this.ID,
                "1",
                DescriptionTextBox != null ? DescriptionTextBox.ClientID : string.Empty,
                HiddenHtmlControlName,
                this.ClientID,
                GlobalObject.escape(GRM.GetString(typeof(HtmlEditorForm), "Error.UploadingImageTooLarge")),
                GlobalObject.escape(GRM.GetString(typeof(HtmlEditorForm), "Error.ClipboardActiveX.NotInstalled"))),
            true);

            // Without a text box, the iframe and the optional outer toolbar are added to Controls
            // here, during prerender.
            if (DescriptionTextBox == null)
            {
                InitHtmlFrameContainer(true);
            }
            else
            {
                DescriptionTextBox.Height = Unit.Percentage(100);
                DescriptionTextBox.Width = Unit.Percentage(100);
                DescriptionTextBox.TextMode = TextBoxMode.MultiLine;

                // The extra text box attributes are applied only when DisplayLocalizationButton is
                // true. Here that property returns false and the attributes property returns null,
                // but subclasses may override both.
                if (DisplayLocalizationButton)
                {
                    var attributes = TextBoxAdditionalAttributes;
                    if (attributes != null)
                    {
                        foreach (var attribute in attributes)
                        {
                            DescriptionTextBox.Attributes.Add(attribute.Key, attribute.Value);
                        }
                    }
                }
            }

            base.OnPreRender(e);
        }
        
        protected virtual Control CreateOuterToolBar()
        {
            var toolbar = new HtmlGenericControl("div");
            toolbar.Attributes["class"] = "HtmlEditor_OuterToolbar";
            toolbar.Attributes.Add("align", "right");

            if (DisplayLocalizationButton)
            {
                var localize = new Image
                {
                    Width = Unit.Pixel(24),
                    Height = Unit.Pixel(24),
                    ImageUrl = "/SPS/Images/Icons/24x24/flag_generic.png",
                    CssClass = "HtmlEditor_Localizer",
                    AlternateText = "Localize"
                };
                // The localize icon starts hidden.
                localize.Style.Add(HtmlTextWriterStyle.Display, "none");

                toolbar.Controls.Add(localize);
            }

            if (DisplayHtmlControlIndicator)
            {
                // The blockUI jQuery plugin is loaded only when the expander icon is shown.
                ScriptHelper.RegisterScriptFile("/SPS/_Scripts/jquery.blockUI.js");

                var sizeControl = new Image
                {
                    Width = Unit.Pixel(16),
                    Height = Unit.Pixel(16),
                    ImageUrl = "/SPS/Images/Icons/16x16/font.png",
                    CssClass = "HtmlEditor_Expander",
                    AlternateText = "Minimize/Maximize"
                };

                toolbar.Controls.Add(sizeControl);
            }

            return toolbar;
        }

        protected virtual Dictionary<string, string> TextBoxAdditionalAttributes
        {
            get
            {
                return null;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // In print view the sanitized HTML is written directly, with each img tag marked
            // PrintVisible. No hidden input or child controls are rendered.
            if (PrintViewHelper.IsContainerForPrint(this))
            {
                writer.Write(FixHtml(Html));
            }
            else
            {
                // The hidden input is created at render time, outside the control tree. It holds
                // the sanitized Value, and its name matches what OnLoad reads on the next
                // postback.
                var htmlControlCache = new HtmlInputHidden
                {
                    ID = HiddenHtmlControlName,
                    Value = Value,
                };

                htmlControlCache.RenderControl(writer);
                base.Render(writer);
            }
        }

        protected virtual Guid GetObjectId()
        {
            return ObjectID;
        }

        protected virtual Guid GetObjectTypeId()
        {
            return ObjectTypeID;
        }

        private void OnValueChanged(string value)
        {            
            // Ignored while read-only, so TextChanged fires only for editable editors. It is
            // raised with null event args.
            if (!ReadOnly)
            {
                Value = value;
                if (TextChanged != null)
                {
                    TextChanged(this, null);
                }
            }
        }

        private void InitHtmlFrameContainer(bool addControls)
        {          
            // An unset Height falls back to 100%.
            var height = Height.IsEmpty ? Unit.Percentage(100) : Height;
            var typeId = GetObjectTypeId();
            var objectId = GetObjectId();

            var tabStrip = TabStripDisplay ? "TabStrip=1" : string.Empty;
            // Builds the query string from ReadOnly, an optional TabStrip and UserCulture. For an
            // editable editor with a tab strip under a German UI culture it is
            // "?ReadOnly=0&TabStrip=1&UserCulture=de-DE". The same "TabStrip=1" text is also
            // written as a bare attribute on the iframe element.
            var url = "?ReadOnly=" + (ReadOnly ? "1" : "0");
            url += string.IsNullOrEmpty(tabStrip) ? string.Empty : "&" + tabStrip;
            url = url + "&UserCulture=" + Thread.CurrentThread.CurrentUICulture.Name;
            // The control ID fills both objId and ControlID. ObjectID and TypeID come from the
            // overridable getters, so a subclass can supply other IDs.
            var content = string.Format("<iframe frameborder=\"0\" style=\"width:100%;height:{0};\" id=\"HtmlEditorFrame\" name=\"HtmlEditorFrame\" objId=\"{1}\" scrolling=\"no\" src=\"{2}{3}\" ControlID=\"{1}\" ObjectID=\"{4}\" TypeID=\"{5}\" {6} {7}></iframe>",
                height,
                ID,
                ResolveUrl("~/Controls/HtmlEditor/HtmlEditorForm.aspx"),
                url, objectId, typeId, tabStrip, AdditionalAttributes);
            // The outer toolbar and its CSS class are added only when addControls is true. The
            // class is appended again on each such call.
            if (addControls && (DisplayHtmlControlIndicator || DisplayLocalizationButton))
            {
                CssClass = CssClass + " HtmlEditor_WithOuterToolbar";
                Controls.Add(CreateOuterToolBar());
            }

            // Reusing the existing literal lets the ReadOnly setter refresh the markup without
            // adding a second control.
            if(HtmlFrameContainer == null)
            {
                HtmlFrameContainer = new LiteralControl(content);
            }
            else
            {
                HtmlFrameContainer.Text = content;
            }

            if(addControls)
                Controls.Add(HtmlFrameContainer);
        }

        private static string FixHtml(string html)
        {
            // For example, "<IMG src=x>" becomes "<img PrintVisible='true' src=x>". The tag name
            // always comes out in lower case.
            return _matchExp.Replace(html, @"<img PrintVisible='true'");
        }
    }
}
