/*
 * Marks a property or parameter with an entity class name and an attribute name, both kept as
 * plain strings.
 */
using System;

namespace Valnonex.Contracts.Common
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class AssociatedSchemaAttributeAttribute : Attribute
    {
        public AssociatedSchemaAttributeAttribute(string entityClass, string attributeName)
        {
            this.EntityClassName = entityClass;
            this.AttributeName = attributeName;
        }

        /// <summary>
        /// Leaves both names null so they can be set by named arguments.
        /// </summary>
        public AssociatedSchemaAttributeAttribute()
        {
        }

        public string EntityClassName { get; set; }

        public string AttributeName { get; set; }
    }
}
