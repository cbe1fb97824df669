/*
 * Describes one schema attribute: its data type, nullability, length, a default-value flag,
 * whether it holds HTML and, for pickups, the pickup data definition, attribute name and value
 * column. Name, display name, description, id and display expression come from SchemaEntry.
 */
namespace Valnonex.Contracts.Platform.Schema.DataContracts
{
	#region Using Directives

	using System.Runtime.Serialization;

	#endregion

	[DataContract(Namespace = "http://contracts.example/Services/DataServices/v1")]
	public class SchemaAttribute : SchemaEntry
	{
		[DataMember]
		public AttributeType Datatype { get; set; }

		[DataMember]
		public bool AllowNull { get; set; }

		[DataMember]
		public bool IsPickup { get; set; }

		[DataMember]
		public bool HasDefaultValue { get; set; }

		[DataMember]
		public int Length { get; set; }

		[DataMember]
		public SchemaEntryDescriptor PickupDataDefinition { get; set; }

		[DataMember]
		public string PickupAttributeName { get; set; }

		[DataMember]
		public string PickupValueDbColumnName { get; set; }

		[DataMember]
		public int BizState { get; set; }

		[DataMember]
		public bool ContainsHtml { get; set; }
	}
}
