/*
 * An ordered list of journal parameters whose names must be unique, compared without case in the
 * current culture. Typed Add helpers build a JournalEntryParameter, add it through the duplicate
 * check and return it for further setup. The whole collection can be written to XML and read back,
 * and the XmlInclude list lets XmlSerializer handle each of the five parameter subclasses.
 */
namespace Valnonex.Contracts.Platform.Journal
{
	#region Using Directives

	using System;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Runtime.Serialization;
	using System.Xml;
	using System.Xml.Serialization;

	#endregion Using Directives

	[XmlRoot("parameters")]
	[XmlInclude(typeof (JournalEntryParameter))]
	[XmlInclude(typeof (JournalEntryDataObjectParameter))]
	[XmlInclude(typeof (JournalEntryAttachmentParameter))]
	[XmlInclude(typeof (JournalEntryPickupValueParameter))]
	[XmlInclude(typeof (JournalEntryResourceStringParameter))]
	[CollectionDataContract]
	public class JournalEntryParameterCollection : Collection<JournalEntryParameterBase>
	{
		/// <summary>
		/// Add and Insert both pass through here, so adding "Amount" after "amount" throws
		/// ArgumentException and leaves the collection unchanged; a null item throws before the
		/// check because item.Name is read.
		/// </summary>
		protected override void InsertItem(int index, JournalEntryParameterBase item)
		{
			if (this.GetParameterByName(item.Name) != null)
			{
				throw new ArgumentException(
					string.Format("Parameter with name '{0}' has been already added to the collection", item.Name));
			}

			base.InsertItem(index, item);
		}

		/// <summary>
		/// Scans in order and returns the first match or null; a null name matches only a parameter
		/// whose Name is also null.
		/// </summary>
		public JournalEntryParameterBase GetParameterByName(string name)
		{
			foreach (JournalEntryParameterBase p in this.Items)
			{
				if (string.Compare(p.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
					return p;
			}

			return null;
		}

		public JournalEntryParameter AddStringParameter(string name, string value)
		{
			var p = new JournalEntryParameter(name, value);
			this.Add(p);

			return p;
		}

		public JournalEntryParameter AddDateTimeParameter(string name, DateTime value)
		{
			// Passes an empty format, which the Format setter stores as null.
			return this.AddDateTimeParameter(name, value, string.Empty);
		}

		public JournalEntryParameter AddDateTimeParameter(string name, DateTime value, string format)
		{
			var p = new JournalEntryParameter(name, value);
			p.Format = format;
			this.Add(p);

			return p;
		}

		public JournalEntryParameter AddBooleanParameter(string name, bool value)
		{
			var p = new JournalEntryParameter(name, value);
			this.Add(p);

			return p;
		}

		public JournalEntryParameter AddDecimalParameter(string name, decimal value)
		{
			var p = new JournalEntryParameter(name, value, false);
			this.Add(p);

			return p;
		}

		public JournalEntryParameter AddIntParameter(string name, int value)
		{
			var p = new JournalEntryParameter(name, value);
			this.Add(p);

			return p;
		}

		public JournalEntryParameter AddCurrencyParameter(string name, decimal value)
		{
			var p = new JournalEntryParameter(name, value, true);
			this.Add(p);

			return p;
		}

		/// <summary>
		/// Returns null for null or empty input and for any XML that fails to parse or map, since
		/// every exception is swallowed; DTDs are refused and no external resolver is used.
		/// </summary>
		public static JournalEntryParameterCollection Deserialize(string xml)
		{
			JournalEntryParameterCollection result = null;

			if (!string.IsNullOrEmpty(xml))
			{
				try
				{
					var serializer = new XmlSerializer(typeof (JournalEntryParameterCollection));
					var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
					using (var reader = XmlReader.Create(new StringReader(xml), settings))
					{
						result = (JournalEntryParameterCollection)serializer.Deserialize(reader);
					}
				}
				catch
				{
				}
			}
			return result;
		}

		/// <summary>
		/// Writes the collection with XmlSerializer under a parameters root element, the form that
		/// Deserialize reads back.
		/// </summary>
		public string Serialize()
		{
			var serializer = new XmlSerializer(typeof (JournalEntryParameterCollection));
			StringWriter writer = new StringWriter();
			serializer.Serialize(writer, this);

			return writer.ToString();
		}
	}
}
