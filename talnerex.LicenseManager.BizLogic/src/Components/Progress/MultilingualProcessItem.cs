using System;
using System.Diagnostics.CodeAnalysis;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;

namespace talnerex.LicenseManager.BizLogic.Components.Progress
{
    /// <summary>
    /// Represents a key/value pair. Used to display progress status messages.
    /// This version can be serialized and its caption is localized when converted with Localize().
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class MultilingualProcessItem
    {
        private ResourceString _captionResId;
        private string _value;

        /// <summary>
        /// Leaves caption and value null. Localize() still works on such an entry.
        /// </summary>
        public MultilingualProcessItem()
        {
        }

        public MultilingualProcessItem(ResourceString captionResId, string value)
        {
            _captionResId = captionResId;
            _value = value;
        }

        /// <summary>
        /// The value of this process item
        /// This value will not be localized, so don't put multilingual text into this field!
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// ResourceString value of the caption of this process item.
        /// This value is localized when the process item is converted with Localize().
        /// </summary>
        public ResourceString Caption
        {
            get { return _captionResId; }
            set { _captionResId = value; }
        }

        /// <summary>
        /// Returns a localized version of this process item.
        /// </summary>
        public ProcessItem Localize()
        {
            ProcessItem pi = new ProcessItem();
            // A missing caption becomes an empty string rather than null, so the returned
            // ProcessItem never gets a null caption. Otherwise the text comes from the resource
            // reference's ToString().
            pi.Caption = Caption != null ? Caption.ToString() : string.Empty;
            // Passed through unchanged with no localization, so a null value stays null.
            pi.Value = Value;
            return pi;
        }
    }
}
