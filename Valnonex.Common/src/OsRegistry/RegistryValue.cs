/*
 * Serializable holder for one registry value: its name, its data and its Microsoft.Win32 value
 * kind.
 */
using System;
using ValueKind = Microsoft.Win32.RegistryValueKind;

namespace Valnonex.Common.OsRegistry
{
    [Serializable]
    public class RegistryValue
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public ValueKind ValueKind { get; set; }
    }
}
