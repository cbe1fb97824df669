/*
 * Holds one search condition row: the attribute tag and its display text, the value to compare,
 * the comparison operator, the attribute type, and flags for boolean, removable, changeable and
 * pickup rows. Apart from the value setter, every member simply stores what it is given.
 */
namespace talnerex.SPS.WebUI.Components.Controls.Search
{
    using talnerex.SPS.DataLayer.Query;
    using talnerex.SPS.DataLayer.Schema;
    using talnerex.SPS.Utility;
    using talnerex.SPS.WebUI.Components.Controls.BoundControls;
    using talnerex.SPS.WebUI.Resources;
    using AttributeType = talnerex.SPS.DataLayer.Schema.AttributeType;

    public class SearchAreaConditionRow
    {
        #region Members

        private string _AttributeTag;
        private string _AttributeDisplayString;

        protected string attributeValue;

        public bool IsBoolean;
        public bool IsRemovable = true;
        public bool IsChangeable = true;
        public string SearchBoxWidth = "100%";
        public ComparerOperation ComparerSign = ComparerOperation.Equal;
        public AttributeType AttributeType = AttributeType.Normal;
        private bool _isPickup;
        #endregion

        #region Properties

        public string AttributeTag { get => _AttributeTag; set => _AttributeTag = value; }
        public string AttributeDisplayString { get => _AttributeDisplayString; set => _AttributeDisplayString = value; }
        public string AttributeValue
        {
            get => attributeValue;
            set
            {
                // A null value is stored as an empty string, so readers of AttributeValue never
                // get null; setting null and then reading returns "".
                if (value == null)
                    attributeValue = string.Empty;
                else
                    attributeValue = value;
            }
        }

        public bool IsPickup { get => _isPickup; set => _isPickup = value; }


        #endregion

    }
}
