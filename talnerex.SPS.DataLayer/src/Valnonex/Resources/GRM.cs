using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Valnonex.Resources
{
    /// <summary>
    /// Global resource manager: looks resource strings up in the resources embedded in the caller's
    /// assembly (resource base name = type name). A key without a resource comes back as it is.
    /// </summary>
    public static class GRM
    {
        private static readonly ConcurrentDictionary<string, ResourceManager> _managers = new ConcurrentDictionary<string, ResourceManager>();

        /// <summary>
        /// Gets the string of a key from the resources of the given type.
        /// </summary>
        public static string GetString(Type resourceType, string key)
        {
            return GetString(resourceType, key, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Gets the string of a key from the resources of the given type in the given culture.
        /// </summary>
        public static string GetString(Type resourceType, string key, CultureInfo culture)
        {
            if (resourceType == null) return key;
            return Lookup(resourceType.Assembly, resourceType.FullName, key, culture);
        }

        /// <summary>
        /// Gets the string of a key from the resources of the named type in an assembly.
        /// </summary>
        public static string GetString(Assembly assembly, string typeName, string key)
        {
            return Lookup(assembly, typeName, key, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Gets a string by its full name "Type.Name.Key" from the resources of an assembly.
        /// </summary>
        public static string GetString(Assembly assembly, string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName)) return resourceName;
            int index = resourceName.LastIndexOf('.');
            if (index <= 0) return Lookup(assembly, assembly?.GetName().Name, resourceName, CultureInfo.CurrentUICulture);
            string value = Lookup(assembly, resourceName.Substring(0, index), resourceName.Substring(index + 1), CultureInfo.CurrentUICulture);
            return value == resourceName.Substring(index + 1) ? resourceName : value;
        }

        /// <summary>
        /// Formats a resource string with its arguments in the current culture.
        /// </summary>
        public static string GetFormat(string format, params object[] args)
        {
            if (format == null || args == null || args.Length == 0) return format;
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// Gets a helper bound to the resources of a type.
        /// </summary>
        public static ResHelper GetHelper(Type resourceType)
        {
            return new ResHelper(resourceType);
        }

        private static string Lookup(Assembly assembly, string baseName, string key, CultureInfo culture)
        {
            if (assembly == null || string.IsNullOrEmpty(baseName) || key == null) return key;
            ResourceManager manager = _managers.GetOrAdd(assembly.FullName + "|" + baseName, _ => FindManager(assembly, baseName));
            if (manager == null) return key;
            try
            {
                return manager.GetString(key, culture) ?? key;
            }
            catch (MissingManifestResourceException)
            {
                return key;
            }
        }

        private static ResourceManager FindManager(Assembly assembly, string baseName)
        {
            string[] names;
            try
            {
                names = assembly.GetManifestResourceNames();
            }
            catch (NotSupportedException)
            {
                return null;
            }
            string wanted = baseName + ".resources";
            foreach (string name in names)
            {
                if (string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly);
                }
            }
            return null;
        }
    }
}
