/*
 * Holds one entry as a mutable record of a Guid id, a string value, a string parent id, two
 * expression Guids and a read-only flag, each readable and writable through a plain property.
 */
using System;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// Every field is a Guid, string or bool, so binary serialization of an instance needs no
    /// further setup.
    /// </summary>
    [Serializable]
    public class MultiLinkItem
    {
        private Guid _objectId;
        private string _value;
        private string _parentId;
        private System.Guid _expressionObjectId;
        private System.Guid _expressionTypeId;
        private bool _readOnly;

        /// <summary>
        /// Fills the remaining fields with defaults: ParentId becomes an empty string rather than
        /// null, both expression ids become Guid.Empty, and ReadOnly becomes false.
        /// </summary>
        public MultiLinkItem(Guid objectId, string value)
        {
            _objectId = objectId;
            _value = value;
            _parentId = string.Empty;
            _expressionObjectId = System.Guid.Empty;
            _expressionTypeId = System.Guid.Empty;
            _readOnly = false;
        }

        /// <summary>
        /// Stores each argument unchecked, so a null parentId stays null here, unlike the
        /// two-argument constructor.
        /// </summary>
        public MultiLinkItem(System.Guid objectId, string value, string parentId, System.Guid expressionObjectId, System.Guid expressionTypeId, bool readOnly)
        {
            _objectId = objectId;
            _value = value;
            _parentId = parentId;
            _expressionObjectId = expressionObjectId;
            _expressionTypeId = expressionTypeId;
            _readOnly = readOnly;
        }

        public Guid ObjectId
        {
            get { return _objectId; }
            set { _objectId = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Kept as a string, not a Guid like ObjectId, so comparisons with it are textual.
        /// </summary>
        public string ParentId
        {
            get { return _parentId; }
            set { _parentId = value; }
        }

        public System.Guid ExpressionObjectId
        {
            get { return _expressionObjectId; }
            set { _expressionObjectId = value; }
        }

        public System.Guid ExpressionTypeId
        {
            get { return _expressionTypeId; }
            set { _expressionTypeId = value; }
        }

        /// <summary>
        /// Only a stored flag; every setter in this class still changes its field whatever this
        /// holds.
        /// </summary>
        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }        
    }
}
