/*
 * Reads and writes attributes of SPS objects, and derives values from schema metadata, pickup
 * tables and journal rows. A write starts as rows of class, attribute and value.
 * ConvertRequestDataArrayToDictionary groups these into a class-to-attribute-to-value map, and
 * GetObjectRequest builds a request with one fragment per class that lists just those columns.
 * UpdateProperties then loads the object, assigns the values and saves once. Pausing periods come
 * from journal entries with pausing actions, with the activity's PausedMinutes as a fallback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Journal;

namespace talnerex.ServiceManager.BizLogic.Utility
{
    internal static class DataHelper
    {
        public static readonly Guid IncidentTypeId = SVMConst.IncidentTypeId;

        /// <summary>
        /// Returns false when the schema builder has no type for the id or the metadata value is
        /// null; any other value goes through bool.Parse, so text other than a true/false spelling
        /// throws FormatException.
        /// </summary>
        public static bool ArchivingIsEnabled(Guid typeId)
        {
            var schemaBuilder = SPSDataEngine.Instance().GetSchemaBuilder();
            var type = schemaBuilder.Types.ContainsKey(typeId) ? schemaBuilder.Types[typeId] : null;
            var archivingEnabled = type?.SPSMetaInfo["ArchivingEnabled"];
            return archivingEnabled != null && bool.Parse(archivingEnabled);
        }

        /// <summary>
        /// Fetches only the one named column of one class, and loads it before UpdateAttribute is
        /// called on the loaded SpsObject.
        /// </summary>
        public static void UpdateProperty(Guid typeId, Guid objectId, string className, string name, object newValue)
        {
            var objRequest = new ObjectRequest(typeId, objectId, FragmentSelectOption.All);
            var fragmentRequest = new FragmentRequestBase(className, ColumnSelectOption.List, name);
            objRequest.FragmentRequestList.Add(fragmentRequest);
            objRequest.Load();
            objRequest.SpsObject.UpdateAttribute(className, name, newValue);
        }

        public static ObjectRequest GetObjectRequest(Guid typeId, Guid objectId, IEnumerable<object> data)
        {
            return GetObjectRequest(typeId, objectId, ConvertRequestDataArrayToDictionary(data));
        }

        private static ObjectRequest GetObjectRequest(Guid typeId, Guid objectId, Dictionary<string, Dictionary<string, object>> data)
        {
            var objRequest = new ObjectRequest(typeId, objectId, FragmentSelectOption.All);
            if (data != null)
            {
                // Each class gets one fragment whose column list is its attribute names joined by
                // commas: ClassA with A1 and A2 gives "A1,A2". A class with an empty map gets no
                // fragment.
                foreach (var (className, ourProps) in data)
                    if (ourProps.Count > 0)
                    {
                        var fragmentRequest = new FragmentRequestBase(className, ColumnSelectOption.List,
                            string.Join(",", ourProps.Keys));
                        objRequest.FragmentRequestList.Add(fragmentRequest);
                    }
            }

            return objRequest;
        }

        /// <summary>
        /// Null or empty input does nothing. The single row ["ClassA", "A1, A2", "x"] becomes
        /// ClassA → {A1: "x", A2: "x"}, so both attributes receive the same value.
        /// </summary>
        public static void UpdateProperties(Guid typeId, Guid objectId, object[] data)
        {
            if (data != null && data.Length > 0)
                UpdateProperties(typeId, objectId, ConvertRequestDataArrayToDictionary(data));
        }

        /// <summary>
        /// Climbs the Parent chain and stops at the culture whose parent is the invariant culture,
        /// returning that culture's LCID. For de-AT the parent is de, whose parent is invariant, so
        /// the LCID of de comes back. The invariant culture returns its own LCID because it is its
        /// own parent.
        /// </summary>
        public static int GetBaseLocaleId(CultureInfo culture)
        {
            if (culture == null)
                throw new ArgumentNullException(nameof(culture));

            while (true)
            {
                var parentCulture = culture.Parent;
                if (parentCulture.Equals(CultureInfo.InvariantCulture))
                    return culture.LCID;

                culture = parentCulture;
            }
        }

        public static bool? GetVisibilityInPortal(ActivityAction entryType) => GetVisibilityInPortal((int)entryType);

        /// <summary>
        /// Selects the pickup row whose Value equals the entry type, with a filter such as
        /// "Value=5", and converts its VisibleInPortal column. Null means there was no table or no
        /// matching row.
        /// </summary>
        public static bool? GetVisibilityInPortal(int entryType)
        {
            const string pickupDataTableName = "SPSJournalEntryPickupType";

            var table = PickupBroker.Instance.GetPickupDataTable(pickupDataTableName);
            if (table != null)
            {
                var rows = table.Select($"Value={entryType}");
                if (rows.Length > 0)
                    return Convert.ToBoolean(rows[0]["VisibleInPortal"]);
            }

            return null;
        }

        /// <summary>
        /// Reads only TypeID from the SPSCommonClassBase rows whose UsedInType equals the object id
        /// and takes the first row. Guid.Empty means nothing matched.
        /// </summary>
        public static Guid GetTypeId(Guid objectId)
        {
            var row = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"), "TypeID", $"UsedInType = '{objectId}'").Rows.Cast<DataRow>().FirstOrDefault();
            return row?.Field<Guid>("TypeID") ?? Guid.Empty;
        }

        /// <summary>
        /// For OLA use, the cutoff is OlaStartDate, or CreatedDate when OlaStartDate is null;
        /// otherwise there is no cutoff. Periods found in the journal win. Only when there are none
        /// and PausedMinutes is positive is a warning logged and one period at CreatedDate
        /// returned. Null means no pausing.
        /// </summary>
        public static PausingPeriod[] GetPausingPeriods(SPSObject obj, bool forOla)
        {
            var actRow = obj["SPSActivityClassBase"];
            var olaStartDate = forOla ? actRow.Field<DateTime?>("OlaStartDate") : null;
            var journalTable = obj.ObjectDataSet.Tables[SVMConst.JournalClassName];
            var pausingPeriods = GetPausingPeriods(journalTable, forOla ? olaStartDate ?? actRow.Field<DateTime>("CreatedDate"): null);
            if (pausingPeriods is {Length: > 0})
                return pausingPeriods;

            var pausingMinutes = actRow.Field<int?>("PausedMinutes");
            if (pausingMinutes is > 0)
            {
                LogFactory.GetLog(typeof(DataHelper))?.Warning("Unable retrieve pausing periods for activity {0}. Using fallback calculation.", actRow["TicketNumber"]);
                return new[]
                {
                    new PausingPeriod(actRow.Field<DateTime>("CreatedDate"), pausingMinutes.Value)
                };
            }

            return null;
        }

        /// <summary>
        /// Keeps rows with a pausing action, a non-null date strictly after any cutoff and a
        /// positive duration, sorted by date. With cutoff 10:00, a customer-wait entry at 09:00
        /// (duration 30) and a Service entry at 11:00 (duration 15) leave one period: 11:00 with
        /// 15. A null table gives null and an empty table gives an empty array.
        /// </summary>
        public static PausingPeriod[] GetPausingPeriods(DataTable journalTable, DateTime? olaStartDate)
        {
            var data = journalTable?
                .AsEnumerable()
                .Select(row =>
                {
                    var createdDate = row.Field<DateTime?>("CreatedDate");
                    var action = (ActivityAction?)row.Field<int?>("ActivityAction") ?? default;
                    // A duration counts only when SolutionParams deserialises and its duration
                    // parameter holds a boxed int. A missing parameter or another value type gives
                    // 0, and the row is then dropped.
                    var duration = row.Field<string>("SolutionParams") is { } paramsString &&
                                           JournalEntryParameterCollection.Deserialize(paramsString) is { } journalParams &&
                                           journalParams.GetParameterByName("duration") is JournalEntryParameter
                                           {
                                               Value: int intDuration
                                           }
                        ? intDuration
                        : 0;

                    return (createdDate, action, duration);
                });

            return data?
                .Where(data => HasPausingInterval(data.action)
                               && data.createdDate != null
                               && (!olaStartDate.HasValue || olaStartDate.Value < data.createdDate.Value)
                               && data.duration > 0)
                .Select(data => new PausingPeriod(data.createdDate.GetValueOrDefault(), data.duration))
                .OrderBy(pp => pp.PausedDate)
                .ToArray();
        }

        /// <summary>
        /// Returns the newest row with a pausing action, ignoring duration and cutoff. Rows with a
        /// null CreatedDate sort last. A null table or no match gives null.
        /// </summary>
        public static DataRow GetLastPausingRow(DataTable journalTable) =>
            journalTable?
                .AsEnumerable()
                .Where(row => HasPausingInterval((ActivityAction)(row.Field<int?>("ActivityAction") ?? default)))
                .OrderByDescending(row => row.Field<DateTime?>("CreatedDate"))
                .FirstOrDefault();

        private static bool HasPausingInterval(ActivityAction action) => action
            is ActivityAction.SetWaitingStateCustomer
            or ActivityAction.Service
            or ActivityAction.SetWaitingStateEscalated
            or ActivityAction.SetWaitingStateVendor
            or ActivityAction.SetWaitingStateRelatedItem;

        /// <summary>
        /// Each item needs at least two elements: a class, an attribute list and an optional value,
        /// which is null when absent. Comma-separated attribute names are split and trimmed, and
        /// each name gets the value. Entries with an empty class or attribute are dropped. Example:
        /// [C, "a, b", 1] then [C, a, 2] gives C → {a: 2, b: 1}. Null data returns null.
        /// </summary>
        private static Dictionary<string, Dictionary<string, object>> ConvertRequestDataArrayToDictionary(IEnumerable<object> data) =>
            //// the `data' parameter is in the (unknown) format of:
            //// [
            //// [object-type1, attribute1, value],
            //// [object-type1, attribute2, value],
            ////  .....
            //// [object-type1, attribute-N, value],
            //// [object-type2, attribute1, value],
            //// ]
            //// If one value appears multiple times, the last one wins.
            data?    //// skip empty classes or attribute names
                .SelectMany(item =>
                {
                    // In an object[], the first two elements are cast to string, so non-string
                    // values throw InvalidCastException. Any other item shape throws
                    // ArgumentException.
                    var tuple = item switch
                    {
                        string[] arr when arr.Length > 1 => arr.Length > 2
                            ? (arr[0], arr[1], arr[2])
                            : (arr[0], arr[1], null as object),
                        object[] arr when arr.Length > 1 => arr.Length > 2
                            ? ((string, string, object))(arr[0], arr[1], arr[2])
                            : ((string, string, object))(arr[0], arr[1], null),
                        _ => throw new ArgumentException("Invalid data format", nameof(data))
                    };
                    return (tuple.Item2 ?? string.Empty).Split(',').Select(col => (tuple.Item1, col.Trim(), tuple.Item3));
                })
                .Where(item => !string.IsNullOrEmpty(item.Item1) && !string.IsNullOrEmpty(item.Item2))
                .GroupBy(item => item.Item1)
                .ToDictionary(classGroup => classGroup.Key,
                    classGroup => classGroup
                        .GroupBy(item => item.Item2)
                        .ToDictionary(attrGroup => attrGroup.Key, attrGroup => attrGroup.Select(it => it.Item3)
                            .LastOrDefault()));

        /// <summary>
        /// Loads the object with only the listed columns, writes each value through the class row's
        /// indexer, then saves everything with a single Update. The load has to come before any row
        /// access.
        /// </summary>
        private static void UpdateProperties(Guid typeId, Guid objectId, Dictionary<string, Dictionary<string, object>> data)
        {
            if (data != null && data.Count > 0)
            {
                var objRequest = GetObjectRequest(typeId, objectId, data);
                objRequest.Load();
                var spsObject = objRequest.SpsObject;
                foreach (var className in data.Keys)
                {
                    var ourProps = data[className];
                    var row = spsObject[className];
                    foreach (var (key, value) in ourProps)
                    {
                        row[key] = value;
                    }
                }

                spsObject.Update();
            }
        }
    }
}
