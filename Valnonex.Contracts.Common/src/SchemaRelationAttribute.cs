/*
 * Tags a property, parameter or return value with a schema relation name and kind, and the
 * constructor sets the kind to Class by default.
 */
using System;

namespace Valnonex.Contracts.Common
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class SchemaRelationAttribute : System.Attribute
    {
        public SchemaRelationAttribute()
        {
            Type = SchemaRelationType.Class;
        }

        public SchemaRelationType Type { get; set; }

        public string Name { get; set; }
    }
}
