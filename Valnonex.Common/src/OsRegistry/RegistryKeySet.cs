/*
 * Holds a snapshot of one registry key: its own name, its parent path, its values and its child
 * keys. The constructor splits a full backslash-separated path into these parts, and the lists
 * start empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valnonex.Common.OsRegistry
{
    [Serializable]
    public class RegistryKeySet
    {
        private const string LocalMachinePath = "HKEY_LOCAL_MACHINE";
        public string Name { get; set; }
        public string Path { get; set; }
        public IList<RegistryValue> Values { get; set; }
        public IList<RegistryKeySet> SubKeys { get; set; }

        public RegistryKeySet(string path)
        {
            // A null or empty path leaves Name and Path null.
            if (!string.IsNullOrEmpty(path))
            {
                Name = path.Substring(path.LastIndexOf(@"\", StringComparison.Ordinal) + 1);
                // The HKEY_LOCAL_MACHINE prefix and its backslash are dropped from Path, while
                // other hive names are kept. For example, "HKEY_LOCAL_MACHINE\SOFTWARE\Foo"
                // (length 31) starts at 19 with length 31-19-3-1=8, giving "SOFTWARE".
                // "HKEY_CURRENT_USER\Foo" gives "HKEY_CURRENT_USER". Math.Max and Math.Min keep a
                // bare hive name from producing a negative length.
                Path = path.StartsWith(LocalMachinePath)
                    ? path.Substring(Math.Min(LocalMachinePath.Length + 1, path.Length), Math.Max(0, path.Length - (LocalMachinePath.Length + 1) - Name.Length - 1))
                    : path.Substring(0, Math.Max(0, path.Length - Name.Length - 1));
            }

            Values = new List<RegistryValue>();
            SubKeys = new List<RegistryKeySet>();
        }

        public object GetValue(string name)
        {
            if (name == null)
                return null;

            if (Values == null)
                return null;

            // Names match case-insensitively, and SingleOrDefault throws if two values share a
            // name that differs only in case.
            var value = Values.SingleOrDefault(a => a.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            return value == null ? null : value.Value;
        }
    }
}
