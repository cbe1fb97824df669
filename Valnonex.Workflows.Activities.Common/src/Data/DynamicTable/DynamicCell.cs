/*
 * Holds one table cell's text, colours and font settings, tied to the column it belongs to. Font
 * weight, style and family are WPF types marked XmlIgnore, so each is mirrored by a string
 * property that XML serialization writes and reads back. Setting the typed property refreshes its
 * string, and setting the string parses it back into the typed property. The display size is not
 * set directly: assigning CellFontSize copies that object's FontSize into FontSize.
 */
using System.Windows;
using System.Windows.Media;

namespace Valnonex.Workflows.Activities.Common.Data.DynamicTable
{
    public class DynamicCell : DynamicTablePartBase
    {
        /// <summary>
        /// The owning column; it can only be set through a constructor.
        /// </summary>
        private DynamicColumn _dynamicColumn;
        private string _value;
        private double _fontSize;
        private FontFamily _fontFamily;
        private string _fontFamilyStr;
        private Color _foreground;
        private Color _background;
        private System.Windows.FontWeight _fontWeight;
        private string _fontWeightStr;
        private System.Windows.FontStyle _fontStyle;
        private string _fontStyleStr;
        private System.Windows.TextDecorationCollection _textDecoration;
        private DynamicCellFontSize _cellFontSize;

        public DynamicCell()
        {
        }

        /// <summary>
        /// Shorthand for an empty cell with black text on a white background.
        /// </summary>
        public DynamicCell(DynamicColumn dynamicColumn, DynamicCellFontSize cellFontSize, FontFamily fontFamily) : this(dynamicColumn, string.Empty, cellFontSize, fontFamily, Colors.Black, Colors.White) { }
        
        public DynamicCell(DynamicColumn dynamicColumn, string value, DynamicCellFontSize cellFontSize, FontFamily fontFamily, Color foreground, Color background)
        {
            _dynamicColumn = dynamicColumn;
            _value = value;
            // Goes through the property so FontFamilyStr is filled in as well.
            FontFamily = fontFamily;
            _foreground = foreground;
            _background = background;

            // These are assigned through their properties, not the fields, so FontSize and the
            // weight and style strings are derived here too.
            CellFontSize = cellFontSize;
            FontWeight = System.Windows.FontWeights.Normal;
            FontStyle = System.Windows.FontStyles.Normal;
            TextDecoration = null;
        }
        public DynamicColumn DynamicColumn => _dynamicColumn;

        [System.Xml.Serialization.XmlIgnore]
        public System.Windows.FontWeight FontWeight
        {
            get => _fontWeight;
            set
            {
                // The string is rebuilt only when the weight changes, so assigning the current
                // weight leaves FontWeightStr untouched.
                if(value != _fontWeight)
                {
                    _fontWeight = value;
                    _fontWeightStr = _fontWeight.ToString();
                }
            }
        }

        public string FontWeightStr
        {
            get => _fontWeightStr;
            set
            {
                _fontWeightStr = value;
                // A null or empty string is stored as given, but the typed weight keeps its
                // previous value, so the two can disagree.
                if(!string.IsNullOrEmpty(_fontWeightStr))
                {
                    // FontWeightConverter parses names such as "Bold"; the FontWeight setter then
                    // rewrites _fontWeightStr from the parsed value.
                    this.FontWeight = (System.Windows.FontWeight)new System.Windows.FontWeightConverter().ConvertFromString(_fontWeightStr);
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public System.Windows.FontStyle FontStyle
        {
            get => _fontStyle;
            set
            {
                if(value != _fontStyle)
                {
                    _fontStyle = value;
                    _fontStyleStr = _fontStyle.ToString();
                }
            }
        }

        public string FontStyleStr
        {
            get => _fontStyleStr;
            set
            {
                _fontStyleStr = value;
                // Same rule as FontWeightStr: an empty string leaves FontStyle unchanged.
                if (!string.IsNullOrEmpty(_fontStyleStr))
                {
                    FontStyle = (System.Windows.FontStyle)new System.Windows.FontStyleConverter().ConvertFromString(_fontStyleStr);
                }
            }
        }

        public System.Windows.TextDecorationCollection TextDecoration
        {
            get => _textDecoration;
            set => _textDecoration = value;
        }

        public string Value
        {
            get => _value;
            set => _value = value;
        }

        public double FontSize
        {
            get => _fontSize;
            set => _fontSize = value;
        }

        public DynamicCellFontSize CellFontSize
        {
            get { return _cellFontSize; }
            set
            {
                // A null font size object is ignored, so the previous size and FontSize stay in
                // place.
                if (value != null)
                {
                    _cellFontSize = value;
                    // Copied once at assignment; later writes to FontSize do not touch
                    // CellFontSize.
                    FontSize = _cellFontSize.FontSize;
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public FontFamily FontFamily
        {
            get => _fontFamily;
            set
            {
                _fontFamily = value;
                // The family's Source string is what gets serialized; a null family gives a null
                // string.
                _fontFamilyStr = value?.Source;
            }
        }

        public string FontFamilyStr
        {
            get => _fontFamilyStr;
            set
            {
                _fontFamilyStr = value;
                // Rebuilds the typed family from the deserialized name, which in turn resets
                // _fontFamilyStr from its Source.
                FontFamily = new FontFamily(_fontFamilyStr);
            }
        }

        public Color Foreground
        {
            get => _foreground;
            set => _foreground = value;
        }

        public Color Background
        {
            get => _background;
            set => _background = value;
        }
    }
}
