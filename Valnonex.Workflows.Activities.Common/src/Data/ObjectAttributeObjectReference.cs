/*
 * Attribute reference that also records the schema object describing its result.
 */
namespace Valnonex.Workflows.Activities.Common.Data
{
	public class ObjectAttributeObjectReference : ObjectAttributeReference
	{
		public ObjectAttributeObjectReference() { }
		public SchemaObjectDescriptor ResultSchemaObject { get; set; }
	}
}
