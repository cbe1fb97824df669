/*
 * Renders one selected row as a checked checkbox followed by its display text, and exposes the row
 * through IDataItemContainer. DisplayText, Value and Key read a named column from a DbDataRecord,
 * DataRowView or DataRow. Null data, an empty column name or any other data type gives an empty
 * string. Rendering replaces the element's normal output with literal markup. A div with id "div_"
 * plus the key wraps a small table, and an editable item's checkbox calls
 * RemoveMultiTextBoxLinkItem with the owning control's ID.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Data.Common;
using System.Data;
using System.Web.UI.WebControls;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls {
	[Serializable()]
	public class MultiTextBoxLinkItem : HtmlGenericControl, IDataItemContainer, INamingContainer {

		private object _data;
		private int _itemIndex;
		private string _displayMember;
		private string _valueMember;
		private string _keyMember;
		private string _mainControlID;
		private bool _readOnly;

		public MultiTextBoxLinkItem(string mainControlID, int itemIndex, object data, string keyMember, string displayMember, string valueMember, bool readOnly) {
			_mainControlID = mainControlID;
			_data = data;
			_itemIndex = itemIndex;
			_displayMember = displayMember;
			_valueMember = valueMember;
			_keyMember = keyMember;
			_readOnly = readOnly;
			// CSS float left lines successive items up side by side.
			Style.Add("float", "left");
		}

		public virtual object Data {
			get { return _data; }
		}

		#region IDataItemContainer Members

		object System.Web.UI.IDataItemContainer.DataItem {
			get { return Data; }
		}

		/// <summary>
		/// DataItemIndex and DisplayIndex both return the position assigned by the creator.
		/// </summary>
		int System.Web.UI.IDataItemContainer.DataItemIndex {
			get { return _itemIndex; }
		}

		int System.Web.UI.IDataItemContainer.DisplayIndex {
			get { return _itemIndex; }
		}

		#endregion

		public virtual string DisplayText {
			get {
				if (Data != null && !string.IsNullOrEmpty(_displayMember)) {
					if (Data is DbDataRecord) {
						DbDataRecord rec = (DbDataRecord) Data;
						int ordinal = rec.GetOrdinal(_displayMember);
						if (ordinal != -1) {
							return rec.GetValue(ordinal).ToString();
						}
					} else if (Data is DataRowView) {
						DataRowView rec = (DataRowView) Data;
						return rec.Row[_displayMember].ToString();
					} else if (Data is DataRow) {
						DataRow rec = (DataRow)Data;
						return rec[_displayMember].ToString();
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Unlike DisplayText and Key, this returns the raw column object, which may be DBNull, and
		/// is converted to text only when rendered.
		/// </summary>
		public virtual object Value {
			get {
				if (Data != null && !string.IsNullOrEmpty(_valueMember)) {
					if (Data is DbDataRecord) {
						DbDataRecord rec = (DbDataRecord) Data;
						int ordinal = rec.GetOrdinal(_valueMember);
						if (ordinal != -1) {
							return rec.GetValue(ordinal);
						}
					} else if (Data is DataRowView) {
						DataRowView rec = (DataRowView) Data;
						return rec.Row[_valueMember];
					} else if (Data is DataRow) {
						DataRow rec = (DataRow)Data;
						return rec[_valueMember];
					}
				}
				return string.Empty;
			}
		}

		public virtual string Key {
			get {
				if (Data != null && !string.IsNullOrEmpty(_keyMember)) {
					if (Data is DbDataRecord) {
						DbDataRecord rec = (DbDataRecord) Data;
						int ordinal = rec.GetOrdinal(_keyMember);
						if (ordinal != -1) {
							return rec.GetValue(ordinal).ToString();
						}
					} else if (Data is DataRowView) {
						DataRowView rec = (DataRowView)Data;
						return rec.Row[_keyMember].ToString();
					} else if (Data is DataRow) {
						DataRow rec = (DataRow)Data;
						return rec[_keyMember].ToString();
					}
				}
				return string.Empty;
			}
		}

		public override void RenderControl(HtmlTextWriter writer) {
			if (!string.IsNullOrEmpty(DisplayText)) {
				// Key and value go into attributes and are attribute-encoded, while the display
				// text is HTML-encoded as element content.
				string key = HttpUtility.HtmlAttributeEncode(Key);
				string value = HttpUtility.HtmlAttributeEncode(Convert.ToString(Value));
				string displayText = HttpUtility.HtmlEncode(DisplayText);
				StringBuilder builder = new StringBuilder();
				// Placeholder {1} is either the disabled attribute or nothing. For example, key
				// "42" read-only gives <div disabled="disabled" id="div_42" ...>.
				builder.Append(string.Format("<div {1} id=\"div_{0}\" class=\"treelinkViewItem\"><table class=\"treelinkViewItem\"><tr>", key, _readOnly ? "disabled=\"disabled\"" : ""));
				if (!_readOnly)
					builder.Append(string.Format("<td><input type=\"checkbox\" checked value=\"{1}\"  onclick=\"RemoveMultiTextBoxLinkItem(this, '{0}');\" /></td>", _mainControlID, key));
				else
					builder.Append(string.Format("<td><input type=\"checkbox\" checked value=\"{0}\"/></td>", key));
				// The display text is followed by a ";" separator, and the value is carried in the
				// cell's value attribute.
				builder.Append(string.Format("<td value=\"{0}\" class=\"MultiTextBoxLinkItemItem\">{1};</td></tr></table></div>", value, displayText));
				Literal lit = new Literal();
				lit.Text = builder.ToString();
				lit.RenderControl(writer);
			} else {
				// Any item whose display text comes out empty throws here instead of rendering.
				throw new ArgumentNullException(DisplayText);
			}
		}
	}
}
