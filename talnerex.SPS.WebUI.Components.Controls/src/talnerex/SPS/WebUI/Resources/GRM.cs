using System;
using System.Reflection;
using System.Web;

namespace talnerex.SPS.WebUI.Resources
{
    /// <summary>
    /// Resource manager of the web UI: type, page and assembly strings come from the resources embedded in the
    /// assemblies (see Valnonex.Resources.GRM); global strings from this assembly's "talnerex.SPS.WebUI.Resources";
    /// custom strings from the web application's global resources. A key without a resource comes back as it is.
    /// </summary>
    public static class GRM
    {
        private const string GlobalResources = "talnerex.SPS.WebUI.Resources";

        private const string CustomResources = "Custom";

        public static string GetString(string key)
        {
            return Valnonex.Resources.GRM.GetString(typeof(GRM).Assembly, GlobalResources, key);
        }

        public static string GetString(Type resourceType, string key)
        {
            return Valnonex.Resources.GRM.GetString(resourceType, key);
        }

        public static string GetString(Assembly assembly, string typeName, string key)
        {
            return Valnonex.Resources.GRM.GetString(assembly, typeName, key);
        }

        public static string GetString(Assembly assembly, string resourceName)
        {
            return Valnonex.Resources.GRM.GetString(assembly, resourceName);
        }

        public static string GetFormat(string format, params object[] args)
        {
            return Valnonex.Resources.GRM.GetFormat(format, args);
        }

        public static string GetCustomString(string id)
        {
            return GetCustomString(CustomResources, id);
        }

        public static string GetCustomString(string fileName, string id)
        {
            if (HttpContext.Current == null) return id;
            try
            {
                return HttpContext.GetGlobalResourceObject(fileName, id) as string ?? id;
            }
            catch (Exception)
            {
                return id;
            }
        }

        public static ResHelper GetHelper(Type resourceType)
        {
            return new ResHelper(resourceType);
        }
    }
}
