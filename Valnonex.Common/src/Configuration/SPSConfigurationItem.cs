/*
 * Holds an immutable key, value and version. A key of the form section-name yields its section.
 */
using System;

namespace Valnonex.Common.Configuration
{
    public class SPSConfigurationItem
    {
        public long Version { get; }
        public string Key { get; }
        public string Value { get; }

        public SPSConfigurationItem(string key, string value, long version)
        {
            Key = key;
            Value = value;
            Version = version;
        }

        public bool TryGetSection(out string section)
        {
            section = null;
            if (string.IsNullOrWhiteSpace(Key))
            {
                return false;
            }

            // IndexOf returns 0 for a leading dash and -1 for no dash. For example, "Mail-Host"
            // gives "Mail", "a-b-c" gives "a", and "-Host" returns false.
            if (Key.IndexOf('-') <= 0)
            {
                return false;
            }

            section = Key.Split('-')[0];
            return true;
        }
    }
}
