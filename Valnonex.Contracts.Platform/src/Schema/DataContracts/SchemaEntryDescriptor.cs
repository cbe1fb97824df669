/*
 * A lightweight reference to a schema entry (id, names, description, display expression and
 * SchemaType), used inside other contracts in place of full entries, for example as relation
 * targets.
 */
namespace Valnonex.Contracts.Platform.Schema.DataContracts
{
	#region Using Directives

	using System;
	using System.Runtime.Serialization;

	#endregion

	[DataContract(Namespace = "http://contracts.example/Services/DataServices/v1")]
	public class SchemaEntryDescriptor
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Description { get; set; }
		
		[DataMember]
		public string DisplayExpression { get; set; }
		
		[DataMember]
		public string DisplayName { get; set; }
		
		[DataMember]
		public SchemaType SchemaType { get; set; }
	}
}
