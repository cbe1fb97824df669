/*
 * Serves combo box items as ImagedComboBoxItem objects (image URL, text, id) and rebuilds the
 * items from such a sequence. Before base registration it loads a client script and names client
 * handlers for load and selection change, and before rendering it appends a CSS class.
 */
using System.Collections.Generic;
using System.Linq;

using Telerik.Web.UI;

using talnerex.SPS.WebUI.Components.Logic;


namespace talnerex.SPS.WebUI.Components.Controls.ComboBoxes
{
    /// <summary>
    /// RadComboBox wrapper with additional features for displaying images inside combo box.
    /// </summary>
    public class ImagedComboBox : ComboBoxBase
    {
        #region Public Methods and Properties
        /// <summary>
        /// Provides collection of items данного combo box in serializable format.
        /// </summary>
        public IEnumerable<ImagedComboBoxItem> ImagedComboBoxItems
        {
            get
            {
                // Select runs lazily, so the result reflects Items at the time it is enumerated.
                return Items.Select(item => new ImagedComboBoxItem(item.ImageUrl, item.Text, item.Value));
            }
            set
            {
                // Clearing first makes assignment replace the items rather than add to them.
                Items.Clear();
                // An item's Id becomes the combo box item's Value, the reverse of the getter
                // mapping.
                Items.AddRange(value.Select(item => new RadComboBoxItem {ImageUrl = item.ImageUrl, Text = item.Text, Value = item.Id}));
            }

        }
        #endregion Public Methods and Properties

        #region Methods
        protected override void RegisterScriptControl()
        {
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/ComboBoxes/ImagedComboBox.js", isVersioned: true);

            // Set before base.RegisterScriptControl so the handler names are in place when the
            // base class registers the control.
            OnClientLoad = "showFirstItemImage";
            OnClientSelectedIndexChanging = "showImageOnSelectedItemChanging";

            base.RegisterScriptControl();
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            // The leading space keeps this class apart from any existing ones; it is appended on
            // each PreRender.
            CssClass += " ImagedComboBoxStyle";

            base.OnPreRender(e);
        }
        #endregion Methods
    }

    /// <summary>
    /// Helper structure for making imaged combo box items serializable.
    /// </summary>
    public class ImagedComboBoxItem
    {
        public readonly string ImageUrl;
        public readonly string Text;
        public readonly string Id;

        public ImagedComboBoxItem(string imageUrl, string text, string id)
        {
            this.ImageUrl = imageUrl;
            this.Text = text;
            this.Id = id;
        }
    }
}
