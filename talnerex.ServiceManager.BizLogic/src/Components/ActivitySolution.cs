/*
 * Looks up the creation date of the newest journal entry for one object whose ActivityAction is 5
 * or 84, returning null when no such entry exists.
 */
using System;
using System.Data;
using System.Linq;
using talnerex.SPS.DataLayer;
using Valnonex.DataLayer.Common;
using talnerex.ServiceManager.Common.DataContracts;
namespace talnerex.ServiceManager.BizLogic.Components
{
    internal static class ActivitySolution
    {
        [Obsolete]
        public static DateTime? GetLastPausingDate(Guid objectId)
        {
            // Every call logs a warning before querying.
            LogHelper.GetLogger(typeof(ActivitySolution)).Warning("Using legacy GetLastPausingDate method");
            var query = new FragmentRequestBase(SVMConst.JournalClassId, ColumnSelectOption.List, "CreatedDate");
            query.Where = string.Format(
                "\t[Expression-ObjectID]='{0}'\r\n\tAND {1}\r\n\tAND CreatedDate IS NOT NULL", objectId, Valnonex.Common.AsqlHelper.BuildInCondition("ActivityAction", new[] { 5, 84 }));
            // Top 1 with CreatedDate descending gives the latest entry; null dates are filtered
            // out so they cannot sort first.
            query.TopClause = 1;
            query.AddExtension(new FragmentRequestExtensionOrdered(1, 0, new[] { "CreatedDate", "DESC" }));
            query.Load();
            // The rows come from the table named by SelectTableName; when no entry matches,
            // FirstOrDefault gives null and the method returns null.
            var row = query.DataSet.Tables[query.SelectTableName].AsEnumerable().FirstOrDefault();
            return (row == null) ? (DateTime?)null : row.Field<DateTime?>("CreatedDate");
        }
    }
}
