/*
 * Editor page whose query string matches the one HtmlEditor builds for its iframe. The query
 * values ReadOnly, TabStrip and SpsAttributeName drive it. Read-only requests get an empty
 * container div. Editable requests get a rich text box with client event handlers and an extra
 * insert-image button. OnPreRender publishes the editor and container client IDs to script. For
 * editable requests, Render appends a hidden upload iframe and, unless configuration disables it,
 * a clipboard ActiveX object.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Valnonex.Web.UI.Controls.Utility;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;
using Infragistics.WebUI.WebHtmlEditor;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public class HtmlEditorForm: Page
    {
        #region Private Fields
        
        /// <summary>
        /// Nullable caches, so each query value is parsed at most once per request.
        /// </summary>
        private bool? _readOnly;
        private bool? _tabStripDisplay;

        #endregion

        protected RichTextBox HtmlEditor;
        protected HtmlTableCell ControlContainer;

        public bool ReadOnly
        {
            get
            {
                if(_readOnly == null)
                {
                    var readOnly = Request.QueryString["ReadOnly"] ?? string.Empty;
                    // Only the exact value "1" counts as true. A missing value counts as false.
                    _readOnly = readOnly == "1";
                }
                return _readOnly.Value;
            }
        }

        public bool TabStripDisplay
        {
            get
            {
                if (_tabStripDisplay == null)
                {
                    var tabStrip = Request.QueryString["TabStrip"] ?? string.Empty;
                    _tabStripDisplay = tabStrip == "1";
                }
                return _tabStripDisplay.Value;
            }
        }

        public string SpsAttributeName
        {
            get
            {
                // May be null when the value is absent. JavaScriptStringEncode in OnLoad then
                // emits an empty string.
                return Request.QueryString["SpsAttributeName"];
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The HtmlEditor field stays null in read-only mode, which is why the later steps
            // check it or ReadOnly before use.
            if (ReadOnly)
            {
                ControlContainer.Controls.Add(new LiteralControl(String.Format(@"<div id=""HtmlReadonlyModeContainer"" class=""HtmlEditorFormContainerStyle CommonBorder""></div>")));
            }
            else
            {
                InitializeHtmlEditor();
            }
            ScriptManager.RegisterStartupScript(this, GetType(), "htmlEditorAttributeName", String.Format(@"<script>var _htmlEditorAttributeName = ""{0}"";</script>", HttpUtility.JavaScriptStringEncode(SpsAttributeName)), false);
            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/HtmlEditor/HtmlEditorForm.js");
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/GlobalControl.js");

            // In read-only mode HtmlEditorId is an empty string.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "HtmlEditorFormStrings", 
																	"var HtmlEditorId = '" + (HtmlEditor != null ? HtmlEditor.ClientID : string.Empty) + 
																	"'; var EditorContainerId = '" + ControlContainer.ClientID + "';", true);

            base.OnPreRender(e);

            if (HtmlEditor != null)
            {
                HtmlEditor.RightClickMenu.Enabled = false;
                HtmlEditor.RightClickMenu.Items.Clear();
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            // The upload frame and ActiveX markup are written after the page's own output, and
            // only for editable requests.
            if (!ReadOnly)
            {
                var is64Bit = ClientRequestHelper.IsX64(Page);
                RenderFrameForUploadings(writer, is64Bit);
            }
        }

        private static void RenderFrameForUploadings(HtmlTextWriter writer, bool is64Bit)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "iUploadFrame");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, "iUploadFrame");
            writer.AddAttribute(HtmlTextWriterAttribute.Style, "width: 0px; height: 0px;");
            writer.AddAttribute(HtmlTextWriterAttribute.Src, "/SPS/Controls/HtmlEditor/UploadingAttachments.aspx");
            // onreadystatechange calls OnUploadFrameLoad when the frame's load state changes.
            writer.AddAttribute("onreadystatechange", "OnUploadFrameLoad(this);");
            writer.AddAttribute("frameborder", "0");

            writer.RenderBeginTag(HtmlTextWriterTag.Iframe);
            writer.RenderEndTag(); /// IFrame
            
            // Skipped when the service desk configuration disables ActiveX. Otherwise the codebase
            // points to ClientActiveX64.cab for clients detected as x64 and to ClientActiveX.cab
            // for all others.
            if (!GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DisableActiveX)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Id, "ClipboardActiveX");
                writer.AddAttribute("classid", "CLSID:E496DA73-38C2-4EFC-A350-0452FF86D933");
                writer.AddAttribute("codebase", string.Format("/SPS/Controls/HtmlEditor/ClientActiveX{0}.cab", (is64Bit ? "64" : string.Empty)));
                writer.AddAttribute(HtmlTextWriterAttribute.Style, "width:0px;height:0px;");

                writer.RenderBeginTag(HtmlTextWriterTag.Object); /// Object for Client ActiveX
                writer.RenderEndTag(); /// Object
            }
        }

        protected void InitializeHtmlEditor()
        {
            // Created in code during OnLoad with a fixed height of 1200 pixels, then added to the
            // container before the rest of its setup.
            HtmlEditor = new RichTextBox { ID = "HtmlEditor", Height = Unit.Pixel(1200) };

            ControlContainer.Controls.Add(HtmlEditor);

            HtmlEditor.TabStripDisplay = TabStripDisplay;

            HtmlEditor.Attributes.Add("onclick", "javascript:DescriptionEditorOnClick(this);");
            HtmlEditor.Attributes.Add("onkeyup", "javascript:OnChange();");

            // The client event names are assigned in the editor's own PreRender handler, which
            // runs just before it renders.
            HtmlEditor.PreRender += (sender, args) =>
            {
                HtmlEditor.ClientSideEvents.Initialize = "OnHtmlEditorInitialize";
                HtmlEditor.ClientSideEvents.Focus = "OnHtmlAreaGetFocus";
                
                HtmlEditor.ClientSideEvents.BeforeAction = "DescriptionEditorBeforeAction";
                HtmlEditor.ClientSideEvents.AfterAction = "DescriptionEditorAfterAction";

                HtmlEditor.ClientSideEvents.KeyDown = "DescriptionEditorPressKeyDown";
                HtmlEditor.ClientSideEvents.Blur = "DescriptionEditorPressKeyDownOnBlur";
            };

            // LastIndexOf returns -1 when there is no insert separator, so the +1 puts the image
            // button at index 0. Otherwise the button goes right after the last separator.
            var idxInsertSep = HtmlEditor.Toolbar.Items.LastIndexOf(ToolbarItemType.ToolbarInsertSeparator) + 1;
            var buttonInsertImage = new ToolbarButton(ToolbarButtonType.InsertImageButton);

            HtmlEditor.Toolbar.Items.Insert(idxInsertSep, buttonInsertImage);

            buttonInsertImage.ImageName = "InsertImage";
            buttonInsertImage.ImageHeight = 22;
            buttonInsertImage.ImageWidth = 23;
            HtmlEditor.Toolbar.CssClass = "HTMLEditorToolbarClass";
            buttonInsertImage.ToolTip = GetPageString("InsertImageTooltip");
        }

        protected virtual string GetPageString(string key)
        {
            return GRM.GetString(typeof(HtmlEditorForm), key);
        }
    }
}
