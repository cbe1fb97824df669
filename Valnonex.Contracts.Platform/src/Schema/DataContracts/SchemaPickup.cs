/*
 * Same shape as SchemaDataDefinition with no added members; only the distinct type sets it apart
 * when serialized.
 */
namespace Valnonex.Contracts.Platform.Schema.DataContracts
{
	#region Using Directives

	using System.Runtime.Serialization;

	#endregion

	[DataContract(Namespace = "http://contracts.example/Services/DataServices/v1")]
	public class SchemaPickup : SchemaDataDefinition
	{
	}
}
