/*
 * A versioned schema entry holding attributes, relation attributes, related definition descriptors
 * and an integer type code. SchemaPickup is listed as a known type, so it deserializes wherever
 * this type is declared.
 */
namespace Valnonex.Contracts.Platform.Schema.DataContracts
{
	#region Using Directives

	using System.Runtime.Serialization;

	#endregion

	[DataContract(Namespace = "http://contracts.example/Services/DataServices/v1")]
	[KnownType(typeof(SchemaPickup))]
	public class SchemaDataDefinition : SchemaEntryVersion
	{
		[DataMember]
		public SchemaAttribute[] Attributes { get; set; }

		[DataMember]
		public SchemaRelationAttribute[] RelationAttributes { get; set; }

		[DataMember]
		public SchemaEntryDescriptor[] RelatedDataDefinitions { get; set; }

		[DataMember]
		public int DataDefinitionType { get; set; }
	}
}
