/*
 * Customizes an Infragistics HTML editor, with no tab strip, a trimmed toolbar and client-side
 * hooks. On every load, InitializeRichTextBox rebuilds the toolbar before the base load runs. It
 * removes a fixed set of items, drops separators that sit right before another separator, and
 * sizes every button to 23x22. It then adds spell-check, thesaurus, format, size and insert-image
 * controls at positions found by scanning the remaining items. OnPreRender registers the editor's
 * script file and, for percentage heights, a per-instance resizer script.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using Infragistics.WebUI.WebHtmlEditor;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls
{

    public class RichTextBox : BaseHtmlEditor
    { 
        public RichTextBox()
        {
            TabStripDisplay = false;
        }

        /// <summary>
        /// The toolbar is rebuilt on each load, before the base class handles the load.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            InitializeRichTextBox();
            base.OnLoad(e);
        }

        protected virtual void InitializeRichTextBox()
        {
            ClientSideEvents.BeforeAction = "BeforeAction";
            Attributes.Add("onclick", "javascript:RichEditorOnClick(this);");

            // The 100% defaults apply only when the caller or markup has not set a size, so
            // explicit sizes are kept.
            if (Width.IsEmpty) Width = Unit.Percentage(100);
            if (Height.IsEmpty) Height = Unit.Percentage(100);

            Focus = false;

            Toolbar.Items.Remove(ToolbarItemType.FAQ);

            // Each listed type is removed from the toolbar; the rest of the default toolbar stays
            // in its original order.
            var ignoreButtons = new[]
            {
                ToolbarItemType.Bold,
                ToolbarItemType.CutCode,
                ToolbarItemType.Find,
                ToolbarItemType.FontColorPicker,
                ToolbarItemType.FontForeColorPicker,
                ToolbarItemType.FontDropDown,
                ToolbarItemType.FontSizeDropDown,
                ToolbarItemType.ForeColorPicker,
                ToolbarItemType.FormatDropDown,
                ToolbarItemType.Help,
                ToolbarItemType.IncreaseIndent,
                ToolbarItemType.IndentMenu,
                ToolbarItemType.InsertIndent,
                ToolbarItemType.Strikethrough,
                ToolbarItemType.Notepad,
                ToolbarItemType.Outdent,
                ToolbarItemType.Paste,
                ToolbarItemType.SpellChecker,
                ToolbarItemType.Underline,
                ToolbarItemType.Zoom,
                ToolbarItemType.TableEditorInsertTable,
                ToolbarItemType.TableEditorTable
            };
            var items = Toolbar.Items;
            foreach (var item in ignoreButtons)
                items.Remove(item);

            // The item is removed only when its last occurrence is found at an index above 0.
            var result = items.LastIndexOf(ToolbarItemType.MovableImage);
            if (result > 0)
                items.RemoveAt(result);

            // Holds the index of the last MovableImage met in the scan. It stays -1 when there is
            // none, so the spell-check group goes in at index 0.
            var removeIndex = -1;
            for (int i = 0; i < items.Count; i++)
            {
                var currItem = items[i];
                if (currItem is ToolbarImage)
                {
                    var toolbarImage = (ToolbarImage)currItem;
                    var toolbarType = toolbarImage.Type;

                    // A Separator1 followed directly by another separator (type 0 or 1) is
                    // removed, so two dividers are not drawn side by side.
                    if (toolbarType == ToolbarImageType.Separator1)
                    {
                        if (i != items.Count - 1 && items[i + 1] is ToolbarImage)
                        {
                            var toolbarImageNext = (ToolbarImage)items[i + 1];
                            var nextType = toolbarImageNext.Type;
                            if (nextType == ToolbarImageType.Separator1 || nextType == ToolbarImageType.Separator0)
                            {
                                items.Remove(items[i]);
                            }
                        }
                    }
                    else if (toolbarType == ToolbarImageType.MovableImage)
                    {
                        removeIndex = i;
                    }
                }
                else if (currItem is BaseToolbarButton)
                {
                    // Existing buttons get the same 23x22 image size as the buttons added below.
                    var button = currItem as BaseToolbarButton;
                    button.ImageWidth = 23;
                    button.ImageHeight = 22;
                }
            }

            var spellCheckerButton = new ToolbarButton(ToolbarButtonType.SpellCheckerButton);
            spellCheckerButton.ImageWidth = 23;
            spellCheckerButton.ImageHeight = 22;

            var thesaurusButton = new ToolbarButton(ToolbarButtonType.ThesaurusButton);
            thesaurusButton.ImageWidth = 23;
            thesaurusButton.ImageHeight = 22;

            // Example: if the last MovableImage sits at index 2, the spell checker, thesaurus and
            // new separator take indices 3, 4 and 5.
            items.InsertRange(removeIndex + 1, new BaseToolbarItem[]
                {
                    spellCheckerButton,
                    thesaurusButton,
                    new ToolbarImage(ToolbarImageType.Separator1)
                });

            var formatDrowDown = new ToolbarDropDown(ToolbarDropDownType.FormatDropDown);
            var sizeDropDown = new ToolbarDropDown(ToolbarDropDownType.SizeDropDown);
            sizeDropDown.Width = Unit.Pixel(45);
            formatDrowDown.Width = Unit.Pixel(80);
            // Inserting at Count - 1 places the separator and both dropdowns just before the last
            // existing item, which stays at the end.
            items.InsertRange(items.Count - 1, new BaseToolbarItem[] {
				new ToolbarImage(ToolbarImageType.Separator1),
				formatDrowDown,
				sizeDropDown
				});

            var deleteAllImage = items.LastIndexOf(ToolbarItemType.DeleteAllImage);

            // The insert-image dialog button goes right after the last DeleteAllImage item, and
            // only when that item is found past index 0.
            if (deleteAllImage > 0)
            {
                items.Insert(deleteAllImage + 1,
                             new ToolbarDialogButton(ToolbarDialogButtonType.InsertImage, this));
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/RichTextBox.js", true);

            // The resizer runs only for percentage heights. Its key includes ClientID, so each
            // editor on a page registers its own script.
            if (!Height.IsEmpty && Height.Type == UnitType.Percentage)
                Page.ClientScript.RegisterStartupScript(GetType(), "ResizeRichTextBox_" + ClientID, string.Format("var r=new RichTextBoxResizer('{0}');r.attach();", ClientID), true);
            
            base.OnPreRender(e);
        }
    }
}
