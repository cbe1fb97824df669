/*
 * A journal parameter that points to a resource string by its key and by the assembly-qualified
 * name of the type that holds it, both written as XML attributes.
 */
namespace Valnonex.Contracts.Platform.Journal
{
	#region Using Directives

	using System;
	using System.Xml.Serialization;
	using System.Runtime.Serialization;

	#endregion Using Directives

	[DataContract]
	public class JournalEntryResourceStringParameter : JournalEntryParameterBase
	{
		#region Constructors and Destructors

		protected JournalEntryResourceStringParameter()
		{
		}

		/// <summary>
		/// resourceType must not be null, because its AssemblyQualifiedName is read at once.
		/// </summary>
		public JournalEntryResourceStringParameter(string name, string resourceKey, Type resourceType)
			: base(name)
		{
			this.ResourceStringKey = resourceKey;
			this.FullTypeName = resourceType.AssemblyQualifiedName;
		}

		#endregion

		#region Public Properties

		[XmlAttribute("resourceKey")]
		[DataMember]
		public string ResourceStringKey { get; set; }

		[XmlAttribute("fullTypeName")]
		[DataMember]
		public string FullTypeName { get; set; }

		#endregion
	}
}
