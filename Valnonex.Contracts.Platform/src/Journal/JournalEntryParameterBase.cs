/*
 * Abstract root of every journal parameter kind. It carries the parameter Name and lists the five
 * subclasses as known types, so data-contract serialization can restore the concrete kind.
 */
namespace Valnonex.Contracts.Platform.Journal
{
	#region Using Directives

	using System.Xml.Serialization;
	using System.Runtime.Serialization;

	#endregion Using Directives

	[DataContract]
	[KnownType(typeof (JournalEntryParameter))]
	[KnownType(typeof (JournalEntryDataObjectParameter))]
	[KnownType(typeof (JournalEntryAttachmentParameter))]
	[KnownType(typeof (JournalEntryPickupValueParameter))]
	[KnownType(typeof (JournalEntryResourceStringParameter))]
	public abstract class JournalEntryParameterBase
	{
		private bool _isPortalMode;

		#region Properties

		/// <summary>
		/// IsPortalMode and IsExportMode are not data members, so data-contract serialization drops
		/// them and they come back false.
		/// </summary>
		public bool IsPortalMode
		{
			get { return this._isPortalMode; }
			set { this._isPortalMode = value; }
		}


		public bool IsExportMode { get; set; }

		#endregion

		#region Constructors and Destructors

		protected JournalEntryParameterBase()
		{
		}

		protected JournalEntryParameterBase(string name)
		{
			this.Name = name;
		}

		#endregion

		#region Public Properties

		[XmlAttribute("name")]
		[DataMember]
		public string Name { get; set; }

		#endregion
	}
}
