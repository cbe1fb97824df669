/*
 * Describes a relation attribute: its target descriptor, whether it allows null, two cardinality
 * flags and the configuration items in which the target is used.
 */
namespace Valnonex.Contracts.Platform.Schema.DataContracts
{
	#region Using Directives

	using System.Runtime.Serialization;

	#endregion

	[DataContract(Namespace = "http://contracts.example/Services/DataServices/v1")]
	public class SchemaRelationAttribute : SchemaEntry
	{
		[DataMember]
		public bool MultiCardinality { get; set; }

		[DataMember]
		public bool MultiCardinalityInRelation { get; set; }

		[DataMember]
		public bool AllowNull { get; set; }

		[DataMember]
		public SchemaEntryDescriptor Target { get; set; }

		[DataMember]
		public SchemaEntryDescriptor[] TargetUsedInConfigurationItems { get; set; }
	}
}
