/*
 * Loads tabulator records and their type lists through FragmentRequestBase and caches them in
 * process-wide dictionaries behind Instance: tabulators by id, and the child id list of each
 * parent. GetTabInfo, GetTopLevelTabs and GetTabTree all go through GetChildIds and GetTabInfo, so
 * loading a child list also fills the tabulator cache. GetSearchTabInfo adds search settings to
 * the cached object on each call, and GetDefaultTypes keeps its own array. ResetTabulatorInfo
 * drops entries, so the next call reads them from the data layer again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

namespace talnerex.SPS.BizLayer.Client.Tabulators
{
    /// <summary>
    /// Tabulators (SPSContentClassTabulator: navigation tabs, quick start items, search tabs) by id,
    /// with their children (Parent) and, for search tabs, the search settings (SPSContentClassSearchTab)
    /// and the types they offer (SPSContentClassSearchTabType). Loaded once per tabulator and kept for
    /// the process until ResetTabulatorInfo drops it.
    /// </summary>
    public class TabulatorManager
    {
        private const string TabulatorClass = "SPSContentClassTabulator";
        private const string SearchTabClass = "SPSContentClassSearchTab";
        private const string SearchTabTypeClass = "SPSContentClassSearchTabType";

        private static readonly TabulatorManager _instance = new TabulatorManager();
        /// <summary>
        /// Tabulators by id; the cached objects are shared by every caller and every request.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TabulatorInfo> _tabs = new ConcurrentDictionary<Guid, TabulatorInfo>();
        /// <summary>
        /// Ids of the child tabulators per parent (workspace or tabulator), in the order the load
        /// returned them.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Guid[]> _childIds = new ConcurrentDictionary<Guid, Guid[]>();
        /// <summary>
        /// Null means not yet loaded. GetDefaultTypes sets it, and a full reset clears it.
        /// </summary>
        private Guid[] _defaultTypes;

        public static TabulatorManager Instance
        {
            get { return _instance; }
        }

        /// <summary>The tabulator, or null when there is none with that id.</summary>
        public TabulatorInfo GetTabInfo(Guid tabulatorId)
        {
            TabulatorInfo info;
            if (_tabs.TryGetValue(tabulatorId, out info))
                return info;
            info = LoadTabs(string.Format("[Expression-ObjectID] = '{0}'", tabulatorId)).FirstOrDefault();
            if (info != null)
                _tabs[tabulatorId] = info;
            return info;
        }

        /// <summary>The tabulator with its search settings (class, grid layout, where clause ...).</summary>
        public TabulatorInfo GetSearchTabInfo(Guid tabulatorId)
        {
            TabulatorInfo info = GetTabInfo(tabulatorId);
            if (info == null)
                return null;
            // The search tab row is read on every call and is not cached. Its values are written
            // into the cached TabulatorInfo, so later GetTabInfo calls return them too.
            DataTable table = Load(SearchTabClass, string.Format("[Expression-ObjectID] = '{0}'", tabulatorId));
            if (table != null && table.Rows.Count > 0)
            {
                DataRow row = table.Rows[0];
                // Text and id values replace the current ones only when the column holds a value.
                // Flags are OR-ed, so a flag once true stays true until the tabulator is reset,
                // even if the row later says false.
                info.ObjectClassID = GetGuid(row, "ObjectClassID", info.ObjectClassID);
                info.GridLayout = GetGuid(row, "GridLayout", info.GridLayout);
                info.WhereClause = GetString(row, "WhereClause") ?? info.WhereClause;
                info.StructureWhereClause = GetString(row, "StructureWhereClause") ?? info.StructureWhereClause;
                info.DefaultStructureID = GetGuid(row, "DefaultStructure", info.DefaultStructureID);
                info.DefaultObjectTypeID = GetGuid(row, "DefaultObjectType", info.DefaultObjectTypeID);
                info.InitialLoad = GetBool(row, "InitialLoad") || info.InitialLoad;
                info.UseArchivedData = GetBool(row, "UseArchivedData") || info.UseArchivedData;
                info.DisableDelete = GetBool(row, "DisableDelete") || info.DisableDelete;
                info.FilterByTypes = GetBool(row, "FilterByTypes") || info.FilterByTypes;
                info.AdditionalNewObjectParameters = GetString(row, "AdditionalNewObjectParameters") ?? info.AdditionalNewObjectParameters;
            }
            return info;
        }

        /// <summary>The child tabulators of the workspace, sorted.</summary>
        public TabulatorInfo[] GetTopLevelTabs(Guid workspaceId)
        {
            // Children whose record can no longer be loaded give null and are dropped. Array.Sort
            // orders the rest by TabulatorInfo's own comparison.
            TabulatorInfo[] tabs = GetChildIds(workspaceId).Select(GetTabInfo).Where(t => t != null).ToArray();
            Array.Sort(tabs);
            return tabs;
        }

        /// <summary>
        /// The tabulators below the parent: with flat, every direct or nested one in one array (no Childs);
        /// else the direct children, each with its own children in Childs.
        /// </summary>
        public TabulatorTreeInfo[] GetTabTree(Guid parentId, bool flat)
        {
            var result = new List<TabulatorTreeInfo>();
            // The parent is marked visited from the start, so a child that points back to it is
            // not followed.
            AddTree(parentId, flat, result, new HashSet<Guid> { parentId });
            return result.ToArray();
        }

        private void AddTree(Guid parentId, bool flat, List<TabulatorTreeInfo> result, HashSet<Guid> visited)
        {
            foreach (Guid childId in GetChildIds(parentId))
            {
                TabulatorInfo child = GetTabInfo(childId);
                // A tabulator reached a second time is skipped. This keeps cycles from recursing
                // forever and lists each tabulator at most once.
                if (child == null || !visited.Add(childId))
                    continue;
                // Example: parent P has children A and B, and A has child C. Flat gives [A, C, B],
                // each without Childs; otherwise the result is [A with Childs [C], B with empty
                // Childs].
                if (flat)
                {
                    result.Add(new TabulatorTreeInfo(child, null));
                    AddTree(childId, true, result, visited);
                }
                else
                {
                    var childs = new List<TabulatorTreeInfo>();
                    AddTree(childId, false, childs, visited);
                    result.Add(new TabulatorTreeInfo(child, childs.ToArray()));
                }
            }
        }

        /// <summary>Types offered for new objects on every search tab (search tab types bound to no tabulator).</summary>
        public Guid[] GetDefaultTypes()
        {
            if (_defaultTypes != null)
                return _defaultTypes;
            var types = new List<Guid>();
            // Default types are the search tab types whose tabulator reference is null.
            DataTable table = Load(SearchTabTypeClass, "T(SPSContentClassTabulator).ID IS NULL");
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    Guid typeId = GetGuid(row, "NewObjectType", Guid.Empty);
                    // Unlike LoadAllowedTypes, this drops duplicates as well as empty ids.
                    if (typeId != Guid.Empty && !types.Contains(typeId))
                        types.Add(typeId);
                }
            }
            // The same array is handed to every caller until a full reset.
            _defaultTypes = types.ToArray();
            return _defaultTypes;
        }

        /// <summary>Drops the cached tabulator (and, with resetAll, every cached tabulator), so the next call reloads it.</summary>
        public void ResetTabulatorInfo(Guid tabulatorId, bool resetAll)
        {
            if (resetAll)
            {
                // The tabulatorId argument is ignored in this branch.
                _tabs.Clear();
                _childIds.Clear();
                _defaultTypes = null;
                return;
            }
            TabulatorInfo removed;
            Guid[] ids;
            // Dropping the parent's child list makes listings of the parent reload and pick up the
            // changed tabulator. If the tabulator was not cached, its parent's list stays. The
            // tabulator's own children stay in _tabs.
            if (_tabs.TryRemove(tabulatorId, out removed))
                _childIds.TryRemove(removed.ParentID, out ids);
            _childIds.TryRemove(tabulatorId, out ids);
        }

        private Guid[] GetChildIds(Guid parentId)
        {
            // The factory can run more than once when calls race for a new parent. TryAdd keeps
            // any tabulator entries that are already cached.
            return _childIds.GetOrAdd(parentId, id =>
            {
                List<TabulatorInfo> childs = LoadTabs(string.Format("Parent = '{0}'", id));
                foreach (TabulatorInfo child in childs)
                    _tabs.TryAdd(child.TabulatorID, child);
                return childs.Select(c => c.TabulatorID).ToArray();
            });
        }

        private List<TabulatorInfo> LoadTabs(string where)
        {
            var tabs = new List<TabulatorInfo>();
            DataTable table = Load(TabulatorClass, where);
            if (table == null)
                return tabs;
            foreach (DataRow row in table.Rows)
            {
                TabulatorInfo info = CreateTabInfo(row);
                // Each loaded row costs one more load for its allowed types.
                info.AllowedTypes = LoadAllowedTypes(info.TabulatorID);
                tabs.Add(info);
            }
            return tabs;
        }

        private static List<Guid> LoadAllowedTypes(Guid tabulatorId)
        {
            var types = new List<Guid>();
            DataTable table = Load(SearchTabTypeClass, string.Format("T(SPSContentClassTabulator).ID = '{0}'", tabulatorId));
            if (table == null)
                return types;
            foreach (DataRow row in table.Rows)
            {
                Guid typeId = GetGuid(row, "NewObjectType", Guid.Empty);
                if (typeId != Guid.Empty)
                    types.Add(typeId);
            }
            return types;
        }

        internal static TabulatorInfo CreateTabInfo(DataRow row)
        {
            // Missing or null id columns give Guid.Empty.
            var info = new TabulatorInfo(GetGuid(row, "Expression-ObjectID", Guid.Empty), GetGuid(row, "Expression-TypeID", Guid.Empty), GetGuid(row, "ObjectClassID", Guid.Empty));
            info.ParentID = GetGuid(row, "Parent", Guid.Empty);
            info.WorkspaceID = GetGuid(row, "Workspace", Guid.Empty);
            info.Name = GetString(row, "Name");
            // Title falls back to Name when it is missing or null.
            info.Title = GetString(row, "Title") ?? info.Name;
            info.Description = GetString(row, "Description");
            info.ShortDescription = GetString(row, "ShortDescription");
            info.Icon = GetString(row, "Icon");
            // The cast drops the fraction: a Position of 2.7 gives Sort 2, and a missing Position
            // gives 0.
            info.Sort = (int)GetDecimal(row, "Position");
            info.Url = GetString(row, "Url");
            info.UrlParameter = GetString(row, "UrlParameter");
            info.ReferencedObjectId = GetGuid(row, "ReferencedObject", Guid.Empty);
            info.ReferencedObjectTypeId = GetGuid(row, "ReferencedObjectType", Guid.Empty);
            info.StaticContent = GetString(row, "StaticContent");
            info.ShowInContainer = GetBool(row, "ShowInContainer");
            info.ShowBackground = GetBool(row, "ShowBackground");
            info.ShowLogo = GetBool(row, "ShowLogo");
            info.HideInNavigation = GetBool(row, "HideInNavigation");
            info.DisableActions = GetBool(row, "DisableActions");
            info.FilterHigh = GetString(row, "FilterHigh");
            info.FilterMedium = GetString(row, "FilterMedium");
            info.FilterLow = GetString(row, "FilterLow");
            info.FilterHighDescription = GetString(row, "FilterHighDescription");
            info.FilterMediumDescription = GetString(row, "FilterMediumDescription");
            info.FilterLowDescription = GetString(row, "FilterLowDescription");
            return info;
        }

        private static DataTable Load(string className, string where)
        {
            var request = new FragmentRequestBase(className, ColumnSelectOption.All, "");
            request.Where = where;
            request.Load();
            // A request with no table yields null, which the callers treat as no rows.
            return request.DataSet.Tables.Count > 0 ? request.DataSet.Tables[0] : null;
        }

        private static string GetString(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && !row.IsNull(column) ? Convert.ToString(row[column]) : null;
        }

        private static Guid GetGuid(DataRow row, string column, Guid defaultValue)
        {
            // An absent or null column gives defaultValue without calling ParseGuid.
            return row.Table.Columns.Contains(column) && !row.IsNull(column) ? ConvertHelper.ParseGuid(row[column], defaultValue) : defaultValue;
        }

        private static bool GetBool(DataRow row, string column)
        {
            // A missing or null column counts as false.
            return row.Table.Columns.Contains(column) && !row.IsNull(column) && Convert.ToBoolean(row[column]);
        }

        private static decimal GetDecimal(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && !row.IsNull(column) ? Convert.ToDecimal(row[column]) : 0m;
        }
    }
}
