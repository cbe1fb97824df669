/*
 * Configures a rich text box as a borderless, toolbar-less editor for template text, and leaves
 * attribute insertion to client script. The constructor links client key and action events to
 * script functions by name, and swaps the paste-HTML context item for a custom command.
 * RefreshControl restyles the border according to the read-only state. OnPreRender emits the
 * script file and per-instance JavaScript variables for that script, but only when
 * SpsAttributesType is set.
 */
using System;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using Infragistics.WebUI.WebHtmlEditor;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    [Obsolete]
    public class SPSTemplateTextBox : SpsRichTextBox
    {

        private bool _allowEnterKey;
        private static readonly ResHelper _res = GRM.GetHelper(typeof(SPSTemplateTextBox));

        private string _spsAttributesType;

        public SPSTemplateTextBox()
        {
            Toolbar.Style.Add("display", "none");
            TabStripDisplay = false;

            BottomMargin = 0;
            TopMargin = 0;

            UseLineBreak = false;
            StartupMode = StartupMode.EditMode;


            // These strings name client-side JavaScript functions, so they must exist in script on
            // the page. This control registers its own script only when SpsAttributesType is
            // non-empty.
            ClientSideEvents.KeyDown = "PressKeyDown";
            ClientSideEvents.BeforeAction = "BeforeAction";
            ClientSideEvents.AfterAction = "AfterAction";


            // The lookup can come back empty when no paste-HTML item is present, so removal is
            // guarded by the null check.
            var pasteHtml = (HtmlBoxMenuItem)RightClickMenu.FindByKeyOrType(ActionType.PasteHtml, "PasteHtml");
            if (pasteHtml != null)
            {
                RightClickMenu.Items.Remove(pasteHtml);
            }

            // The added item raises HtmlBoxCommand0 under the key CustomTemplate, and the
            // client-side action events receive it.
            var insertAttribute = new HtmlBoxMenuItem();
            insertAttribute.Text = _res.GetTypeString("AddAttribute");
            insertAttribute.ImageName = "/SPS/Images/icons/16x16/documents_new.png";
            insertAttribute.Key = "CustomTemplate";
            insertAttribute.Act = ActionType.HtmlBoxCommand0;

            RightClickMenu.Items.Add(insertAttribute);

            TextWindow.Style.Add("TABLE-LAYOUT", "fixed");

            TextWindow.BorderColor = Color.Transparent;
            TextWindow.BorderStyle = BorderStyle.Solid;
            TextWindow.BorderWidth = Unit.Pixel(0);

            BorderStyle = BorderStyle.None;
            BorderWidth = Unit.Pixel(0);
            BorderColor = Color.Transparent;

            Height = Unit.Pixel(44);
        }

        #region ISPSBoundControl Members

        public override void RefreshControl()
        {
            if (Page.IsCallback)
                return;

            // An invalid binding forces ReadOnly, so the grey read-only styling below also marks
            // invalid controls.
            if (!IsValid)
            {
                ReadOnly = true;
            }

            if (ReadOnly)
            {
                TextWindow.BorderColor = System.Drawing.Color.LightGray;
                TextWindow.BorderWidth = 1;
                TextWindow.ForeColor = System.Drawing.Color.Gray;
            }
            else
            {
                TextWindow.BorderColor = Color.FromArgb(193, 193, 193);
                TextWindow.BorderWidth = 1;
                TextWindow.ForeColor = System.Drawing.Color.Black;
            }
        }

        #endregion

        protected override void OnPreRender(EventArgs e)
        {
            if (!string.IsNullOrEmpty(_spsAttributesType))
            {
                ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/SPSTemplateTextBox.js", true,
                                                        new string[] { "g_attrTitle" }, new string[] { _res.GetTypeString("AttributesTitle") });
                // Both keys include ClientID, so each instance registers its own variables. The
                // attribute type name is converted to its schema ID before being written into the
                // script.
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_" + ClientID,
                     string.Format("var {0}_SPSAttrType = '{1}';",
                        this.ClientID, SPSDataEngineSchemaReader.TypeGetIDFromName(_spsAttributesType)), true);

                // AllowEnterKey is written as quoted bool text. For example, ClientID tb1 with
                // true gives var tb1_AllowEnter = 'True';, so client code sees a string rather
                // than a boolean.
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_AllowEnter" + ClientID,
                     string.Format("var {0}_AllowEnter = '{1}';",
                        this.ClientID, AllowEnterKey), true);
            }
            base.OnPreRender(e);
        }

        public bool AllowEnterKey
        {
            get { return _allowEnterKey; }
            set { _allowEnterKey = value; }
        }

        public string SpsAttributesType
        {
            get { return _spsAttributesType; }
            set { _spsAttributesType = value; }
        }
    }
}
