/*
 * Base of the schema contracts, carrying name, display name, description, id and display
 * expression. The known-type list names the five derived contracts, so the data-contract
 * serializer can restore the actual subclass where a SchemaEntry is declared.
 */
namespace Valnonex.Contracts.Platform.Schema.DataContracts
{
	#region Using Directives

	using System;
	using System.Runtime.Serialization;

	#endregion

	[DataContract(Namespace = "http://contracts.example/Services/DataServices/v1")]
	[KnownType(typeof(SchemaAttribute))]
	[KnownType(typeof(SchemaDataDefinition))]
	[KnownType(typeof(SchemaConfigurationItem))]
	[KnownType(typeof(SchemaPickup))]
	[KnownType(typeof(SchemaRelationAttribute))]
	public class SchemaEntry
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string DisplayName { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public Guid Id { get; set; }
		
		[DataMember]
		public string DisplayExpression { get; set; }
	}
}
