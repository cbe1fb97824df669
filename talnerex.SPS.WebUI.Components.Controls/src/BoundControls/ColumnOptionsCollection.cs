/*
 * Keeps column options keyed by column name, switching on HasExcludeLogics for any inserted item
 * that has no AllowedTypes.
 */
using System.Collections.ObjectModel;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    public class ColumnOptionsCollection : KeyedCollection<string, ColumnOptions>
    {
        protected override string GetKeyForItem(ColumnOptions item)
        {
            // ColumnName is the lookup key, so adding two items with the same name throws.
            return item.ColumnName;
        }

        protected override void InsertItem(int index, ColumnOptions item)
        {
            // if no AllowedTypes are set, enable the HasExcludeLogics property
            if (string.IsNullOrEmpty(item.AllowedTypes) && !item.HasExcludeLogics)
            {
                // This changes the caller's own instance, not a copy.
                item.HasExcludeLogics = true;
            }

            base.InsertItem(index, item);
        }
    }
}
