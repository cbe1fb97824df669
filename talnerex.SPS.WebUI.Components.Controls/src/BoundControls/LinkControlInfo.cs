/*
 * Holds the settings for a link control (client ID, read-only flag, lookup-button visibility,
 * filter-grid CSS classes, selection color and filter mode) in a shape XmlSerializer can
 * round-trip. Scalar settings map to XML attributes and the CSS class set maps to a child element.
 * XmlSerializer needs the empty constructor.
 */
using System;
using System.Xml.Serialization;
using talnerex.SPS.WebUI.Components.Controls.FilterControls;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	[XmlRoot("LinkControlInfo")]
	[Serializable()]
	public class LinkControlInfo {
		private string _clientID;
		private bool _readOnly;
		/// <summary>
		/// Defaults to true, so an instance deserialized without a ShowLookupButton attribute shows
		/// the button.
		/// </summary>
		private bool _showLookupButton = true;
		/// <summary>
		/// Created up front so the empty constructor never leaves it null; the full constructor
		/// replaces it with whatever is passed, null included.
		/// </summary>
		private FilterGridCSSClassInfo _filterGridCSSClasses = new FilterGridCSSClassInfo();
		private string _selectionColor;
		private FilterMode _filterMode;

		public LinkControlInfo() {
			
		}

		public LinkControlInfo(string clientID, bool readOnly, bool showLookupButton, FilterGridCSSClassInfo filterGridCSSClasses, string selectionColor, FilterMode filterMode) {
			_clientID = clientID;
			_readOnly = readOnly;
			_showLookupButton = showLookupButton;
			_filterGridCSSClasses = filterGridCSSClasses;
			_selectionColor = selectionColor;
			_filterMode = filterMode;
		}

		[XmlAttribute("ClientID")]
		public string ClientID {
			get { return _clientID; }
			set { _clientID = value;  }
		}

		[XmlAttribute("ReadOnly")]
		public bool ReadOnly {
			get { return _readOnly; }
			set { _readOnly = value; }
		}

		[XmlAttribute("ShowLookupButton")]
		public bool ShowLookupButton {
			get { return _showLookupButton; }
			set { _showLookupButton = value;  }
		}

		[XmlElement(typeof(FilterGridCSSClassInfo))]
		public FilterGridCSSClassInfo FilterGridCSSClasses {
			get { return _filterGridCSSClasses; }
			set { _filterGridCSSClasses = value;  }
		}

		[XmlAttribute("SelectionColor")]
		public string SelectionColor {
			get { return _selectionColor; }
			set { _selectionColor = value; }
		}

		[XmlAttribute("FilterMode")]
		public FilterMode FilterMode {
			get { return _filterMode; }
			set { _filterMode = value; }
		}
	}
}
