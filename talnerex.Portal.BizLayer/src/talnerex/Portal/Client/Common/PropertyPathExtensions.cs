using System;

namespace talnerex.Portal.Client.Common
{
    /// <summary>
    /// Reads the type of a property by its name or dotted path ("Service.Name"), as the order and
    /// booking tables map their columns to contract properties.
    /// </summary>
    public static class PropertyPathExtensions
    {
        /// <summary>
        /// The type of the property at the path (a nullable's underlying type, as a data column holds it);
        /// null when a step names no property.
        /// </summary>
        public static Type GetPropertyType(this Type type, string propertyName)
        {
            foreach (var name in propertyName.Split('.'))
            {
                var property = type.GetProperty(name);
                if (property == null)
                    return null;
                type = property.PropertyType;
            }
            return Nullable.GetUnderlyingType(type) ?? type;
        }
    }
}
