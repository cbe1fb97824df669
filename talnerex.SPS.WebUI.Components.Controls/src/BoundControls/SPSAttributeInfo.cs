/*
 * Describes an attribute either by schema identifier or by a query attribute type. AttributeType
 * prefers the type of the reader attribute looked up by identifier, and falls back to converting
 * the stored query type when that lookup gives null.
 */
using System;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	[Serializable]
	public class SPSAttributeInfo
	{
		public SPSAttributeInfo(Guid attributeID)
		{
			_attributeID = attributeID;
		}

		public SPSAttributeInfo(DataLayer.Query.AttributeType attrType)
		{
			_attributeType = attrType;
		}

		public SPSAttributeInfo()
		{
		}

		/// <summary>
		/// Looked up again on every access.
		/// </summary>
		public SPSReaderAttribute ReaderAttribute
		{
			get
			{
				return SPSDataEngineSchemaReader.GetReaderAttribute(_attributeID);
			}
		}

		public DataLayer.Schema.AttributeType AttributeType
		{
			get
			{
				// try to get type value from reader attribute
				SPSReaderAttribute readerAttribute = ReaderAttribute;
				if (readerAttribute != null)
				{
					return readerAttribute.AttributeValueType;
				}
				// in this case attribute is sql attribute and _attributeType contains needed value
				else
				{
					return GridLayoutManager.ConvertAttributeType(_attributeType);
				}
			}
		}

		private Guid _attributeID;

		private DataLayer.Query.AttributeType _attributeType;
	}
}
