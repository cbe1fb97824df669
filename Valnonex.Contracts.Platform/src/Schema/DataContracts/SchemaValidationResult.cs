/*
 * Outcome of a schema validation: a validity flag, an error message and, for each column, its
 * name, attribute name, query data type and the descriptors of its relation and attribute data
 * definitions.
 */
namespace Valnonex.Contracts.Platform.Schema.DataContracts
{
	#region Using Directives

	using System.Runtime.Serialization;

	#endregion

	/// <summary>
	/// Describes one column reported in SchemaValidationResult.Columns.
	/// </summary>
	[DataContract(Namespace = "http://contracts.example/Services/DataServices/v1")]
	public class SchemaValidationResultColumn
	{
		[DataMember]
		public string ColumnName { get; set; }

		[DataMember]
		public string AttributeName { get; set; }

		[DataMember]
		public QueryAttributeType DataType { get; set; }

		[DataMember]
		public SchemaEntryDescriptor RelationDataDefinition { get; set; }

		[DataMember]
		public SchemaEntryDescriptor AttributeDataDefinition { get; set; }
	}

	[DataContract(Namespace = "http://contracts.example/Services/DataServices/v1")]
	public class SchemaValidationResult
	{
		[DataMember]
		public bool IsValid { get; set; }
		
		[DataMember]
		public SchemaValidationResultColumn[] Columns { get; set; }
		
		[DataMember]
		public string ErrorMessage { get; set; }
	}
}
