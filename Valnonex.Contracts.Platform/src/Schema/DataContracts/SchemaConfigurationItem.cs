/*
 * A versioned schema entry listing its compositions and the descriptor of its defining data
 * definition; SchemaFullConfigurationItem extends it with full definitions.
 */
namespace Valnonex.Contracts.Platform.Schema.DataContracts
{
	#region Using Directives

	using System.Runtime.Serialization;

	#endregion

	[DataContract(Namespace = "http://contracts.example/Services/DataServices/v1")]
	public class SchemaConfigurationItem : SchemaEntryVersion
	{
		[DataMember]
		public SchemaComposition[] Composition { get; set; }

		[DataMember]
		public SchemaEntryDescriptor DefiningDataDefinition { get; set; }
	}
}
