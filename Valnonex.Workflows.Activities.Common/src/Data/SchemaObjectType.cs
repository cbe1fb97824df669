namespace Valnonex.Workflows.Activities.Common.Data
{
    using System;

    /// <summary>
    /// Type of the Schema object.
    /// </summary>
    [Serializable]
    public enum SchemaObjectType
    {
        /// <summary>
        /// The possible schema object kinds.
        /// </summary>
        CI,
        DD,
        Object,
        ReadOnlyObject,
        AllSchemaObjects
    }
}
