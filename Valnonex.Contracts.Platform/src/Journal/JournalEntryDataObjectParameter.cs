/*
 * A journal parameter naming a data definition, by Guid or by name, together with one or more
 * fragment ids. Each public constructor sets only one of DataDefinition and DataDefinitionName,
 * which leaves the other at Guid.Empty or null. In XML the definition fields become attributes and
 * each fragment id becomes a fragmentId element.
 */
namespace Valnonex.Contracts.Platform.Journal
{
	#region Using Directives

	using System;
	using System.Xml.Serialization;
	using System.Runtime.Serialization;

	#endregion Using Directives

	[DataContract]
	public class JournalEntryDataObjectParameter : JournalEntryParameterBase
	{
		#region Constructors and Destructors

		protected JournalEntryDataObjectParameter()
		{
		}

		public JournalEntryDataObjectParameter(string name, Guid dataDefinitionId, Guid fragmentId)
			: base(name)
		{
			this.DataDefinition = dataDefinitionId;
			this.FragmentIds = new Guid[] { fragmentId };
		}

		/// <summary>
		/// Array forms store the caller's array reference without copying it.
		/// </summary>
		public JournalEntryDataObjectParameter(string name, Guid dataDefinitionId, Guid[] fragmentIds)
			: base(name)
		{
			this.DataDefinition = dataDefinitionId;
			this.FragmentIds = fragmentIds;
		}

		/// <summary>
		/// Name-based form: DataDefinition stays Guid.Empty, so a reader tells the two forms apart
		/// by which value is set.
		/// </summary>
		public JournalEntryDataObjectParameter(string name, string dataDefinitionName, Guid fragmentId)
			: base(name)
		{
			this.DataDefinitionName = dataDefinitionName;
			this.FragmentIds = new Guid[] { fragmentId };
		}

		public JournalEntryDataObjectParameter(string name, string dataDefinitionName, Guid[] fragmentIds)
			: base(name)
		{
			this.DataDefinitionName = dataDefinitionName;
			this.FragmentIds = fragmentIds;
		}

		#endregion

		#region Public Properties

		[XmlArrayItem("fragmentId")]
		[DataMember]
		public Guid[] FragmentIds { get; set; }

		[XmlAttribute("dataDefinition")]
		[DataMember]
		public Guid DataDefinition { get; set; }

		[XmlAttribute("dataDefinitionName")]
		[DataMember]
		public string DataDefinitionName { get; set; }

		#endregion
	}
}
