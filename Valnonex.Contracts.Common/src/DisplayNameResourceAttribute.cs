/*
 * Tags a property or parameter with a display-name resource key, given to the constructor or set
 * as a property.
 */
using System;

namespace Valnonex.Contracts.Common
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class DisplayNameResourceAttribute : System.Attribute
    {
        public DisplayNameResourceAttribute() {}

        public DisplayNameResourceAttribute(string key)
            : this()
        {
            this.ResourceKey = key;
        }

        public string ResourceKey { get; set; }
    }
}
