/*
 * Extends the Infragistics WebHtmlEditor with fixed styling. OnInit creates a
 * HtmlEditorLocalizeAdapter for the editor before base initialization runs. OnLoad flattens the
 * text window border, adds wrapping, layout and CSS classes, then calls base.OnLoad and removes
 * separator items from the toolbar. Render adds a print-view class when PrintViewHelper says the
 * editor sits in a print container.
 */
using System;
using Infragistics.WebUI.WebHtmlEditor;
using System.Web.UI.WebControls;
using System.Drawing;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public class BaseHtmlEditor : WebHtmlEditor
    {
        /// <summary>
        /// Created in OnInit with this editor and kept in a field for the control's lifetime.
        /// </summary>
        HtmlEditorLocalizeAdapter _localizeAdapter;
        protected override void OnInit(EventArgs e)
        {
            _localizeAdapter = new HtmlEditorLocalizeAdapter(this);
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            this.TextWindow.BorderColor = Color.Transparent;
            this.TextWindow.BorderStyle = BorderStyle.Solid;
            this.TextWindow.BorderWidth = Unit.Pixel(0);
            this.TextWindow.Style.Add("word-wrap", "break-word");
            this.TextWindow.CssClass = "BaseHtmlEditorTextWindow";
            this.Style.Add("table-layout", "fixed");
            DropDownStyle.BorderColor = ColorTranslator.FromHtml("#c2c3c6");
            // Classes are appended with a leading space so classes already set on the control are
            // kept.
            this.CssClass                      += " CommonBorder BaseHtmlEditor";
            this.TabStrip.CssClass              += " CommonBorderTop BaseHtmlEditorTabStrip";
            base.OnLoad(e);
            RemoveDoubleSeparators();
        }

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            if (Valnonex.Web.UI.Controls.Utility.PrintViewHelper.IsContainerForPrint(this))
            {
                this.CssClass += " BaseHtmlEditorPrintView";
            }

            base.Render(writer);
        }

        private void RemoveDoubleSeparators()
        {
            ToolbarItemCollection items = this.Toolbar.Items;
            // Removes the item IndexOf finds for the separator type and searches again, until
            // IndexOf returns a negative index; a toolbar with no match skips the loop entirely.
            int separatorIndex = items.IndexOf(ToolbarItemType.Separator);

            while (separatorIndex >= 0)
            {
                items.RemoveAt(separatorIndex);
                separatorIndex = items.IndexOf(ToolbarItemType.Separator);
            }
        }
    }
}
