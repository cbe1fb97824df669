using System;

namespace talnerex.Portal.Client.Common
{
    /// <summary>
    /// Reads a property of an object, or the type of a property, by its name or dotted path ("Service.Name"),
    /// as the order and booking tables map their columns to contract properties.
    /// </summary>
    public static class PropertyPathExtensions
    {
        /// <summary>The value at the path; null as soon as one step gives null.</summary>
        public static object GetPropertyValue(this object obj, string propertyName)
        {
            foreach (var name in propertyName.Split('.'))
            {
                obj = obj.GetType().GetProperty(name).GetValue(obj, null);
                if (obj == null)
                    break;
            }
            return obj;
        }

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
