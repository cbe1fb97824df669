/*
 * Carries the settings of one grid column, a data expression, a format string and three flags, and
 * serializes them by hand through ISerializable. The serialization constructor reads back the same
 * five keys that GetObjectData writes, so a key renamed or added in one place must change in the
 * other too.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	[Serializable()]
	public class FragmentGridColumnInfo : ISerializable
	{
		public FragmentGridColumnInfo()
		{
			// Bind starts true for columns built in code; deserialized instances skip this
			// constructor and take Bind from the stored value.
			Bind = true;
		}

		string _DataExpression;
		public string DataExpression
		{
			get { return _DataExpression; }
			set { _DataExpression = value; }
		}

		string _DataFormat;
		public string DataFormat
		{
			get { return _DataFormat; }
			set { _DataFormat = value; }
		}

		bool _Bind;
		public bool Bind
		{
			get { return _Bind; }
			set { _Bind = value; }
		}

		bool _isCurrencyType;
		public bool IsCurrencyType
		{
			get { return _isCurrencyType; }
			set { _isCurrencyType = value; }
		}

		bool _isPickupType;
		public bool IsPickupType
		{
			get { return _isPickupType; }
			set { _isPickupType = value; }
		}

		public FragmentGridColumnInfo(SerializationInfo Info, StreamingContext Context)
		{
			// GetValue throws when a key is absent, so every key read here must be present in the
			// stored data.
			this.DataExpression = (string)Info.GetValue("DataExpression", typeof(string));
			this.DataFormat = (string)Info.GetValue("DataFormat", typeof(string));
			this.Bind = (bool)Info.GetValue("Bind", typeof(bool));
			this.IsCurrencyType = (bool)Info.GetValue("IsCurrencyType", typeof(bool));
			this.IsPickupType = (bool)Info.GetValue("IsPickupType", typeof(bool));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("DataExpression", this.DataExpression);
			info.AddValue("DataFormat", this.DataFormat);
			info.AddValue("Bind", this.Bind);
			info.AddValue("IsCurrencyType", this.IsCurrencyType);
			info.AddValue("IsPickupType", this.IsPickupType);
		}
	}
}
