/*
 * Reads the dialog tabs of an object type from SPSContentClassObjectDialogTab, sorted by Position.
 * The list for each type id is kept in a process-wide dictionary behind Instance. GetDialogTabs
 * loads a type on its first request. The cache has no reset, so later changes to the tabs show
 * only after the process restarts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using talnerex.SPS.BizLayer.Common.ObjectDialogs;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

namespace talnerex.SPS.BizLayer.Client.ObjectDialogs
{
    /// <summary>
    /// Tabs of the object dialogs (SPSContentClassObjectDialogTab), per object type in Position
    /// order. Loaded once per type and kept for the process.
    /// </summary>
    public class DialogTabManager
    {
        private static readonly DialogTabManager _instance = new DialogTabManager();
        private readonly ConcurrentDictionary<Guid, List<DialogTabInfo>> _tabsByType = new ConcurrentDictionary<Guid, List<DialogTabInfo>>();

        public static DialogTabManager Instance
        {
            get { return _instance; }
        }

        public List<DialogTabInfo> GetDialogTabs(Guid objectTypeId)
        {
            // GetOrAdd may run LoadDialogTabs more than once when requests for a new type race,
            // but only one list is kept. Every caller gets that same list object, so changing it
            // changes it for all later callers.
            return _tabsByType.GetOrAdd(objectTypeId, LoadDialogTabs);
        }

        private static List<DialogTabInfo> LoadDialogTabs(Guid objectTypeId)
        {
            var request = new FragmentRequestBase("SPSContentClassObjectDialogTab", ColumnSelectOption.All, "");
            request.Where = String.Format("ObjectType = '{0}'", objectTypeId);
            request.AddExtension(new FragmentRequestExtensionOrdered(0, 0, new[] { "Position", "ASC" }));
            var requestList = new FragmentRequestList();
            requestList.Add(request);
            requestList.Load();

            var tabs = new List<DialogTabInfo>();
            DataTable table = requestList.ListDataSet.Tables["SPSContentClassObjectDialogTab"];
            // A missing table gives an empty list, which is cached like any other result.
            if (table == null)
                return tabs;
            foreach (DataRow row in table.Rows)
            {
                // Columns that are missing or null give null strings and 0 numbers, so IsOwnership
                // is then false.
                tabs.Add(new DialogTabInfo
                {
                    TabID = ConvertHelper.ParseGuid(row["ID"], Guid.Empty),
                    Name = GetString(row, "Name"),
                    ControlUrl = GetString(row, "ControlUrl"),
                    Icon = GetString(row, "Icon"),
                    NodeType = GetInt(row, "NodeType"),
                    Position = GetInt(row, "Position"),
                    IsOwnership = GetInt(row, "IsOwnership") != 0
                });
            }
            return tabs;
        }

        private static string GetString(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && !row.IsNull(column) ? Convert.ToString(row[column]) : null;
        }

        private static int GetInt(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && !row.IsNull(column) ? Convert.ToInt32(row[column]) : 0;
        }
    }
}
