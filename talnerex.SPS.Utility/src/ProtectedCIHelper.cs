using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.DataProtection;

namespace talnerex.SPS.Utility
{
    /// <summary>
    /// Narrows a where condition on a protected class (data protection of the schema) to the records
    /// that may be offered: records the protection table lists without a state (NotSet: neither
    /// customizable nor customized) are left out. Other classes keep the condition as given.
    /// </summary>
    public static class ProtectedCIHelper
    {
        /// <param name="classNameOrId">Name or id (as string) of the class the condition is for.</param>
        public static string AddProtectedItemFilter(string classNameOrId, string where)
        {
            if (string.IsNullOrEmpty(classNameOrId))
                return where;
            Guid classId;
            ObjectClass objectClass;
            if (Guid.TryParse(classNameOrId, out classId))
                SPSDataEngineSchemaReader.ObjectClasses.TryGetValue(classId, out objectClass);
            else
                SPSDataEngineSchemaReader.ObjectClasses.TryGetValue(classNameOrId, out objectClass);
            return AddProtectedItemFilter(objectClass, where);
        }

        public static string AddProtectedItemFilter(Guid classId, string where)
        {
            ObjectClass objectClass;
            SPSDataEngineSchemaReader.ObjectClasses.TryGetValue(classId, out objectClass);
            return AddProtectedItemFilter(objectClass, where);
        }

        private static string AddProtectedItemFilter(ObjectClass objectClass, string where)
        {
            ProtectedDataItems protectedDataItems = SPSDataEngineSchemaReader.ProtectedDataItems;
            if (objectClass == null || !protectedDataItems.IsProtectedClass(objectClass))
                return where;
            List<Guid> ids = protectedDataItems.GetItemIds(objectClass, DataProtectionState.NotSet);
            if (ids.Count == 0)
                return where;
            string filter = "NOT " + protectedDataItems.GetProtectedAttributeName(objectClass) + " IN ('" + string.Join("', '", ids) + "')";
            return string.IsNullOrEmpty(where) ? filter : "(" + where + ") AND " + filter;
        }
    }
}
