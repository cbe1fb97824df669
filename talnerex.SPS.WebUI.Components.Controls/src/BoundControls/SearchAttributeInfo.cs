using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	/// <summary>
	/// Pairs a search flag with attribute info and forwards the attribute lookups to it; construct
	/// it with a non-null attribute before reading SPSAttribute or AttributeType.
	/// </summary>
	public struct SearchAttributeInfo
	{
		public SearchAttributeInfo (bool isSesarch, SPSAttributeInfo attribute)
		{
			_isSearchAttribute = isSesarch;
			_attributeInfo = attribute;
		}

		public bool IsSearchAttribute 
		{
			get 
			{
				return _isSearchAttribute;
			}
		}

		public SPSReaderAttribute SPSAttribute
		{
			get 
			{
				return _attributeInfo.ReaderAttribute;
			}
		}

		public AttributeType AttributeType
		{
			get 
			{
				return _attributeInfo.AttributeType;
			}
		}

		private bool _isSearchAttribute;
		private SPSAttributeInfo _attributeInfo;
	}
}
