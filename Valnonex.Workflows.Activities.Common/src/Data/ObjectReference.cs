/*
 * Base of the object reference kinds; it carries the schema object each one resolves to.
 */
namespace Valnonex.Workflows.Activities.Common.Data
{
    public abstract class ObjectReference
    {
        public SchemaObjectDescriptor ResultSchemaObject { get; set; }
    }
}
