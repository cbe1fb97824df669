/*
 * Adds a DateTime Version to SchemaEntry; data definitions and configuration items derive from it
 * and are listed as known types.
 */
namespace Valnonex.Contracts.Platform.Schema.DataContracts
{
	#region Using Directives

	using System;
	using System.Runtime.Serialization;

	#endregion

	[DataContract(Namespace = "http://contracts.example/Services/DataServices/v1")]
	[KnownType(typeof(SchemaDataDefinition))]
	[KnownType(typeof(SchemaConfigurationItem))]
	public class SchemaEntryVersion : SchemaEntry
	{
		[DataMember]
		public DateTime Version { get; set; }
	}
}
