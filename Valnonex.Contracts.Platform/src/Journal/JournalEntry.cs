/*
 * A journal record that points at an object by id and type id, with an integer entry type, named
 * parameters, creator, comments and publish and portal-visibility flags. Portal visibility is kept
 * as a nullable value, so "not yet decided" stays distinct from false, and Parameters is created
 * on first read.
 */
namespace Valnonex.Contracts.Platform.Journal
{
	#region

	using System;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	using Newtonsoft.Json;

	#endregion

	[DataContract]
	[XmlRoot("parameter")]
	public class JournalEntry
	{
		private JournalEntryParameterCollection _parameters;

		#region Constructors and Destructors

		public JournalEntry(Guid objectId, Guid objectTypeId, int entryType)
		{
			// Publish starts true in both constructors; callers clear it when needed.
			this.Publish = true;
			this.ObjectId = objectId;
			this.ObjectTypeId = objectTypeId;
			this.EntryType = entryType;
		}

		protected JournalEntry(
			Guid objectId, Guid objectTypeId, int entryType, JournalEntryParameterCollection parameters)
		{
			this.Publish = true;
			this.ObjectId = objectId;
			this.ObjectTypeId = objectTypeId;
			this.EntryType = entryType;
			this._parameters = parameters;
		}

		#endregion

		#region Public Properties

		[DataMember]
		public Guid ObjectId { get; set; }

		[DataMember]
		public Guid ObjectTypeId { get; set; }

		[DataMember]
		public int EntryType { get; set; }

		/// <summary>
		/// Reads false while VisibleInPortalInternal is unset; it is not a data member, so
		/// data-contract serialization carries only the nullable backing value.
		/// </summary>
		public bool VisibleInPortal
		{
			get { return this.VisibleInPortalInternal ?? false; }
			set { this.VisibleInPortalInternal = value; }
		}

		[DataMember]
		[XmlIgnore]
		public bool? VisibleInPortalInternal { get; set; }

		[DataMember]
		[JsonConverter(typeof(JournalEntryParameterCollectionConverter))]
		public JournalEntryParameterCollection Parameters
		{
			// Never returns null: a missing collection is created and kept on first read, so
			// callers can add to it directly.
			get { return this._parameters ?? (this._parameters = new JournalEntryParameterCollection()); }
			set { this._parameters = value; }
		}

		[DataMember]
		public Guid? Creator { get; set; }

		[DataMember]
		public bool Publish { get; set; }

		[DataMember]
		public string Comments { get; set; }

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// Sets visibility only if nothing has set it yet; for example, after VisibleInPortal =
		/// false, calling this with true leaves it false.
		/// </summary>
		public void AdjustVisibilityInPortal(bool visibleInPortal)
		{
			if (this.VisibleInPortalInternal == null)
			{
				this.VisibleInPortalInternal = visibleInPortal;
			}
		}

		#endregion
	}
}
