/*
 * A named journal parameter carrying one scalar value (string, int, bool, DateTime or decimal)
 * plus an optional format string and a currency flag. The public constructors limit which types go
 * in, but the Value setter accepts any object.
 */
namespace Valnonex.Contracts.Platform.Journal
{
	#region Using Directives

	using System;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	#endregion Using Directives

	[DataContract]
	public class JournalEntryParameter : JournalEntryParameterBase
	{
		private string _format;
		private object _value;

		#region Constructors and Destructors

		protected JournalEntryParameter()
		{
		}

		/// <summary>
		/// Private funnel for the typed constructors: each value is boxed to object and kept in one
		/// field.
		/// </summary>
		private JournalEntryParameter(string name, object value)
			: base(name)
		{
			this._value = value;
		}

		public JournalEntryParameter(string name, string value)
			: this(name, (object)value)
		{
		}

		public JournalEntryParameter(string name, int value)
			: this(name, (object)value)
		{
		}

		public JournalEntryParameter(string name, bool value)
			: this(name, (object)value)
		{
		}

		public JournalEntryParameter(string name, DateTime value)
			: this(name, (object)value)
		{
		}

		/// <summary>
		/// Only the decimal form can mark a value as currency; every other constructor leaves
		/// IsCurrency false.
		/// </summary>
		public JournalEntryParameter(string name, decimal value, bool isCurrency)
			: this(name, (object)value)
		{
			this.IsCurrency = isCurrency;
		}

		#endregion

		#region Public Properties

		[XmlElement("value")]
		[DataMember]
		public object Value
		{
			get
			{
				return this._value;
			}
			set
			{
				this._value = value;
			}
		}

		[XmlAttribute("format")]
		[DataMember]
		public string Format
		{
			get
			{
				return this._format;
			}
			// Empty format strings are stored as null, so setting "" and setting null read back
			// the same.
			set
			{
				this._format = string.IsNullOrEmpty(value) ? null : value;
			}
		}

		[XmlAttribute("isCurrency")]
		[DataMember]
		public bool IsCurrency { get; set; }

		#endregion
	}
}
