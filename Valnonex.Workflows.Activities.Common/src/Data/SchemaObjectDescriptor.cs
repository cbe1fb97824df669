/*
 * Serializable description of a schema object by id, type and name. ToString returns just the
 * name.
 */
using System;


namespace Valnonex.Workflows.Activities.Common.Data
{
    [Serializable]
    public class SchemaObjectDescriptor
    {
        public SchemaObjectDescriptor()
        {
        }

        /// <summary>
        /// Passes Guid.Empty as the id, giving a descriptor known only by its type and name.
        /// </summary>
        public SchemaObjectDescriptor(SchemaObjectType schemaType, string schemaObject) :
            this(Guid.Empty, schemaType, schemaObject)
        {
        }

        public SchemaObjectDescriptor(Guid objectId, SchemaObjectType schemaType, string schemaObject)
        {
            this.ObjectId = objectId;
            this.SchemaObjectType = schemaType;
            this.SchemaObjectName = schemaObject;
        }

        public Guid ObjectId { get; set; }
        public SchemaObjectType SchemaObjectType { get; set; }
        public string SchemaObjectName { get; set; }

        public override string ToString() => this.SchemaObjectName;
    }
}
