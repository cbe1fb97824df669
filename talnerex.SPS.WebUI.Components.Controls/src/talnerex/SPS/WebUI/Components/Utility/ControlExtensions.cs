using System.Linq;
using System.Web.UI;

namespace talnerex.SPS.WebUI.Components.Utility
{
    /// <summary>
    /// Contains all extensions for use with Controls
    /// </summary>
    public static class ControlExtensions
    {
        /// <summary>
        /// Finds a Control recursively. Note: returns the first match
        /// </summary>
        /// <param name="control"></param>
        /// <param name="partOfId"></param>
        /// <returns></returns>
        public static Control FindControlByPartOfIdRecursive(this Control control, string partOfId)
        {
            if (control != null)
            {
                // A null or blank ID never matches, and Contains is case-sensitive, so the part
                // must match exactly.
                if (!string.IsNullOrWhiteSpace(control.ID) && control.ID.Contains(partOfId))
                    return control;

                // Depth-first search in child order, so a matching descendant of an earlier child
                // wins over a later sibling; the ID check here only filters out the null misses.
                return control.Controls.Cast<Control>()
                                .Select(child => FindControlByPartOfIdRecursive(child, partOfId))
                                .FirstOrDefault(ctrl => ctrl != null && !string.IsNullOrWhiteSpace(ctrl.ID) && ctrl.ID.Contains(partOfId));
            }
            return null;
        }

        /// <summary>
        /// Gets the normal or generic typed value from the ViewState.
        /// </summary>
        /// <typeparam name="T">Generic Type</typeparam>
        /// <param name="viewState">ViewState</param>
        /// <param name="key">KeyName</param>
        /// <returns>NotFound returns default value or ViewState value with requested type</returns>
        public static T? GetValue<T>(this StateBag viewState, string key) where T : struct
        {
            object value = viewState[key];
            // A stored value of a different type yields null just like a missing key, with no
            // conversion attempted; e.g. an int stored under the key read as long gives null.
            return value is T ? (T?) value : default(T?);
        }

        /// <summary>
        /// Gets the normal or generic typed value from the ViewState. Returns the specified default on a missing value.
        /// </summary>
        /// <typeparam name="T">Generic Type</typeparam>
        /// <param name="viewState">ViewState</param>
        /// <param name="key">KeyName</param>
        /// <param name="defaultValue">Defines for a missing value a default</param>
        /// <returns>NotFound returns default value or ViewState value with requested type</returns>
        public static T GetValueOrDefault<T>(this StateBag viewState, string key, T defaultValue = default(T))
        {
            object value = viewState[key];
            // Unlike GetValue, this works for reference types too; a stored null fails the type
            // test and returns defaultValue.
            return value is T ? (T)value : defaultValue;
        }
	}
}
