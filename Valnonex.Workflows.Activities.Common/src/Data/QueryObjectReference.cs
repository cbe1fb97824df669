/*
 * Object reference defined by a base schema object and a filter string; DynamicObjectReference
 * extends it.
 */
namespace Valnonex.Workflows.Activities.Common.Data
{
    public class QueryObjectReference : ObjectReference
    {
        public SchemaObjectDescriptor BaseSchemaObject { get; set; }
        public string Filter { get; set; }
    }
}
