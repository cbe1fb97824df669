/*
 * A journal parameter that refers to one or more files by Guid id; XML serialization writes each
 * id as a fileId element.
 */
namespace Valnonex.Contracts.Platform.Journal
{
	#region Using Directives

	using System;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	#endregion

	[DataContract]
	public class JournalEntryAttachmentParameter : JournalEntryParameterBase
	{
		#region Constructors and Destructors

		protected JournalEntryAttachmentParameter()
		{
			this.FileIds = null;
		}

		public JournalEntryAttachmentParameter(string name, Guid fildeId)
			: base(name)
		{
			this.FileIds = new Guid[] { fildeId };
		}

		/// <summary>
		/// Keeps the caller's array as is; a null or empty array is accepted.
		/// </summary>
		public JournalEntryAttachmentParameter(string name, Guid[] fildeIds)
			: base(name)
		{
			this.FileIds = fildeIds;
		}

		#endregion

		#region Public Properties

		[XmlArrayItem("fileId")]
		[DataMember]
		public Guid[] FileIds { get; set; }

		#endregion
	}
}
