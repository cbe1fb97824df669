using System;
using Valnonex.Common.Resources;

namespace Valnonex.Resources
{
    /// <summary>
    /// Resource lookups bound to one type: type strings from the type's resources, assembly strings
    /// from the assembly's own resources (base name = assembly name).
    /// </summary>
    public class ResHelper : IResourceManager
    {
        private readonly Type _type;

        public ResHelper(Type type)
        {
            _type = type;
        }

        public string GetTypeString(string key)
        {
            return GRM.GetString(_type, key);
        }

        public string GetTypeString(string key, params object[] args)
        {
            return GRM.GetFormat(GetTypeString(key), args);
        }

        public string GetAsmString(string key)
        {
            return GRM.GetString(_type.Assembly, _type.Assembly.GetName().Name, key);
        }

        public string GetAsmString(string key, params object[] args)
        {
            return GRM.GetFormat(GetAsmString(key), args);
        }

        public string GetGlobalString(string key)
        {
            return GRM.GetString(_type.Assembly, "Valnonex.Resources", key);
        }

        public string GetGlobalString(string key, params object[] args)
        {
            return GRM.GetFormat(GetGlobalString(key), args);
        }
    }
}
