/*
 * Reads, writes and deletes OS registry keys by path as RegistryKeySet values. It also has a
 * ReadKeySafe variant and reads of platform-wide keys.
 */
using System.Collections.Generic;

namespace Valnonex.Common.OsRegistry
{
    public interface IRegistryEditor
    {
        RegistryKeySet ReadKey(string path);
        RegistryKeySet ReadKeySafe(string path);
        IEnumerable<RegistryKeySet> ReadPlatformWideKeys(string path);
        void WriteKey(RegistryKeySet key);
        void DeleteKey(string path);
    }
}
