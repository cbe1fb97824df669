/*
 * An entry in SchemaConfigurationItem.Composition, made of a related data definition descriptor,
 * an integer cardinality and a description.
 */
namespace Valnonex.Contracts.Platform.Schema.DataContracts
{
	#region Using Directives

	using System.Runtime.Serialization;

	#endregion

	[DataContract(Namespace = "http://contracts.example/Services/DataServices/v1")]
	public class SchemaComposition
	{
		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public int Cardinality { get; set; }

		[DataMember]
		public SchemaEntryDescriptor RelatedDataDefinition { get; set; }
	}
}
