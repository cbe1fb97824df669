/*
 * A configuration item that also carries the full SchemaDataDefinition objects, not just their
 * descriptors.
 */
namespace Valnonex.Contracts.Platform.Schema.DataContracts
{
	#region Using Directives

	using System.Runtime.Serialization;

	#endregion

	[DataContract(Namespace = "http://contracts.example/Services/DataServices/v1")]
	public class SchemaFullConfigurationItem : SchemaConfigurationItem
	{
		[DataMember]
		public SchemaDataDefinition[] DataDefinitions { get; set; }
	}
}
