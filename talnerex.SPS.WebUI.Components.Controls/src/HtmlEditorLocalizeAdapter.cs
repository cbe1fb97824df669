/*
 * Attaches to a WebHtmlEditor's PreRender event and, on each render, removes the ClearStyle item
 * from the right-click menu. It then replaces menu texts and toolbar tooltips with strings looked
 * up by keys built from each item's action. Toolbar items whose action name is in the ignore list
 * keep their tooltips; by default that list holds the separators and the custom buttons. Lookups
 * go through GetLocalizedString, which subclasses can override along with each step.
 */
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Infragistics.WebUI.WebHtmlEditor;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public class HtmlEditorLocalizeAdapter
    {
        private List<string> _ignoreToolbarItems;

        private WebHtmlEditor _htmlEditor;

        public HtmlEditorLocalizeAdapter(WebHtmlEditor htmlEditor)
            : this(htmlEditor, new[]
                {
                    ActionType.DoubleSeparator.ToString(),
                    ActionType.Separator.ToString(), 
                    ActionType.RowSeparator.ToString(),
                    ActionType.CustomButton.ToString(),
                    ActionType.CustomMenuButton.ToString()
                })
        {
        }

        public HtmlEditorLocalizeAdapter(WebHtmlEditor htmlEditor, IEnumerable<string> ignoreToolbarItems)
        {
            _htmlEditor = htmlEditor;
            _htmlEditor.PreRender += HtmlEditor_PreRender;
            // The names are copied into a new list, so later changes to the caller's sequence have
            // no effect.
            _ignoreToolbarItems = new List<string>(ignoreToolbarItems);
        }

        private void HtmlEditor_PreRender(object sender, System.EventArgs e)
        {
            Localize();
        }

        private void Localize()
        {
            // Removal runs first so the removed item is not localized.
            RemoveUnusedContextMenuItems();
            LocalizeContextMenu();
            LocalizeToolbarToolTips();
        }

        protected virtual void LocalizeToolbarToolTips()
        {
            foreach (BaseToolbarItem item in _htmlEditor.Toolbar.Items)
            {
                if (_ignoreToolbarItems != null && _ignoreToolbarItems.Contains(item.Act.ToString()))
                {
                    continue;
                }

                // An item whose action is X reads its tooltip from the key HtmlEditor.ToolBar.X.
                item.ToolTip = GetLocalizedString(string.Format("HtmlEditor.ToolBar.{0}", item.Act));
            }
        }

        protected virtual void LocalizeContextMenu()
        {
            foreach (HtmlBoxMenuItem item in _htmlEditor.RightClickMenu.Items)
            {
                // Hyperlink items keep their existing text.
                if (item.Act == ActionType.Hyperlink) continue;
                item.Text = GetLocalizedString(string.Format("HtmlEditor.RightClickMenu.{0}", item.Act));
            }
        }

        protected virtual void RemoveUnusedContextMenuItems()
        {
            foreach (HtmlBoxMenuItem item in _htmlEditor.RightClickMenu.Items)
            {
                if (item.Act == ActionType.ClearStyle)
                {
                    // Breaking right after the removal ends the enumeration before it continues
                    // over the changed collection, so only the first ClearStyle item is removed.
                    _htmlEditor.RightClickMenu.Items.Remove(item);
                    break;
                }
            }
        }

        private void RemoveToolbarItems(List<BaseToolbarItem> itemsToRemove)
        {
            foreach (BaseToolbarItem item in itemsToRemove)
            {
                _htmlEditor.Toolbar.Items.Remove(item);
            }
        }

        protected virtual string GetLocalizedString(string key)
        {
            return GRM.GetString(typeof(HtmlEditorLocalizeAdapter), key);
        }
    }
}
