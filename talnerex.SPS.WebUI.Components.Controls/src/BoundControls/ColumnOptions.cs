using System;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// Serializable, so every property type must stay serializable.
    /// </summary>
    [Serializable]
    public class ColumnOptions
    {
        public ColumnOptions()
        {
        }

        /// <summary>
        /// ColumnName is the key in ColumnOptionsCollection and must be unique there.
        /// </summary>
        public ColumnOptions(string columnName)
            : this()
        {
            ColumnName = columnName;
        }

        /// <summary>
        /// The name of the column to edit.
        /// </summary>
        /// <value>Type: string</value>
        public string ColumnName { get; set; }
        /// <summary>
        /// If true the 'More' command is enabled in LinkSelector dialogs
        /// else it is disabled.
        /// </summary>
        public bool HasExcludeLogics { get; set; }
        /// <remarks> 
        /// A string value containing guids separated by semicolons.
        /// This value is passed as a URL parameter from the edit
        /// controls to the link &amp; multilink dialogs.
        /// </remarks>
        public string AllowedTypes { get; set; }
    }
}
