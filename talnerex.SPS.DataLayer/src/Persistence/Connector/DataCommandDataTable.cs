/*
 * Base for commands that write the changed rows of an ADO.NET DataTable, linking each DataColumn
 * to the schema attribute it maps to and using that link to decide which columns can be inserted,
 * are keys or timestamps, and how long stored values may be. Subclasses choose which row state
 * counts as changed. The first result is cached, so later changes to the table are not seen by the
 * same command. Before writing, CheckDataChangesNotProtected runs the shared system-pickup check
 * and then the subclass hook. GetProtectedIds collects the protected ids read from the original
 * and current row versions.
 */
using System;
using System.Data;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using AttributeType = talnerex.SPS.DataLayer.Schema.AttributeType;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.DataProtection;
using ProtectedDataItems = talnerex.SPS.DataLayer.Schema.Internal.DataProtection.ProtectedDataItems;
using ProtectionLevel = talnerex.SPS.DataLayer.Schema.ProtectionLevel;
using talnerex.SPS.DataLayer.Security;
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal abstract class DataCommandDataTable : DataCommand
    {
        /// <summary>
        /// Filled lazily by PrimaryKeyColumn; it stays null while no column maps to a primary-key
        /// attribute, so in that case the scan repeats on each access.
        /// </summary>
        private DataColumn _primaryKeyColumn;
        private DataColumn _timeStampColumn;
        private readonly BaseExpression _securityCheckWhereExpression;
        private List<DataColumn> _requestColumnsAfterCommand;

        internal DataCommandDataTable(DataTable table, PrePostSecurity checkSecurity, AttributeSecurity attributeSecurity,
            ObjectClass baseClass, Guid typeId, BaseExpression securityCheckWhereExpression)
            : base(checkSecurity, attributeSecurity, baseClass, typeId)
        {
            Table = table;
            _securityCheckWhereExpression = securityCheckWhereExpression;
        }

        internal abstract DataRow[] GetChangedRows();

        /// <summary>
        /// Returns the rows cached by the first call. rowState is only used then, so a later call
        /// with another state, or a call after the table changes, still gets the first array.
        /// </summary>
        protected DataRow[] GetChangedRows(DataViewRowState rowState)
        {
            var changedRows = _changedRows != null
                                  ? _changedRows
                                  : Table.Select(null, null, rowState);
            _changedRows = changedRows;
            return changedRows;
        }

        /// <summary>
        /// Does nothing unless the engine is protected and system pickup updates are not allowed. A
        /// pickup value class at System protection level rejects every change with an
        /// SPSSecurityException, before the subclass check in CheckDataChanges runs.
        /// </summary>
        internal void CheckDataChangesNotProtected()
        {
            if (!SPSDataEngine.Instance().IsProtected) return;
            if (SecurityHelper.IsSystemPickupUpdateAllowed) return;
            if (ProtectionRelevantBaseClass.ClassType == ObjectClassType.PickupValueClass)
            {
                if (ProtectionRelevantBaseClass.ProtectionLevel == ProtectionLevel.System )
                    throw new SPSSecurityException(typeof(DataCommandDataTable), "SystemPickupClassDataChangeNotAllowed");
            }
            CheckDataChanges();
        }

        /// <summary>
        /// Hook for subclass-specific checks; it is empty here and is called only from
        /// CheckDataChangesNotProtected, after the shared checks pass.
        /// </summary>
        protected virtual void CheckDataChanges()
        {
        }

        public override BaseExpression SecurityCheckWhereExpression
        {
            get { return _securityCheckWhereExpression; }
        }

        /// <summary>
        /// For each changed row that IsProtected reports and that has protection-relevant changes,
        /// appends the non-empty original (slot 0) and current (slot 1) ids. Used-in type ids go to
        /// usedInTypes and hard-protected class ids go to ids. The lists are appended to, not
        /// cleared. The same id can be added twice, for example when a modified row keeps its
        /// value, so both slots hold it.
        /// </summary>
        internal void GetProtectedIds(List<Guid> usedInTypes, List<Guid> ids)
        {
            if (!SPSDataEngine.Instance().IsProtected) return;
            foreach (DataRow row in GetChangedRows())
            {
                // Fresh arrays for each row keep one row's ids from carrying into the next.
                Guid[] ciId = new Guid[2];
                Guid[] ddId = new Guid[2];
                if (IsProtected(row, ref ciId, ref ddId))
                {
                    if (HasProtectionRelevantChanges(row))
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            if (ciId[i] != Guid.Empty)
                            {
                                usedInTypes.Add(ciId[i]);
                            }
                            if (ddId[i] != Guid.Empty)
                            {
                                ids.Add(ddId[i]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// By default every changed row counts as relevant; the update command narrows this to rows
        /// whose protection-relevant columns changed.
        /// </summary>
        internal virtual bool HasProtectionRelevantChanges(DataRow changedRow)
        {
            return true;
        }

        public DataTable Table { get; private set; }

        /// <summary>
        /// A column qualifies only if it maps to an attribute that is not an expression Guid, not a
        /// timestamp and not read-only. Unlike the update rule, primary-key columns are allowed.
        /// </summary>
        public bool CanBeInserted(DataColumn column)
        {
            ObjectAttribute attribute = GetAttributeForColumn(column);
            return (attribute != null &&
                            attribute.AttributeValueType != AttributeType.ExpressionGuidType &&
                            attribute.IsTimeStamp == AttributeTimeStamp.NotTimeStamp &&
                            attribute.ReadOnly != AttributeReadOnly.ReadOnly);
        }

        public bool IsPrimaryKeyColumn(DataColumn column)
        {
            ObjectAttribute attribute = GetAttributeForColumn(column);
            if (attribute != null)
                if (attribute.PrimaryKey != AttributePrimaryKey.NotPrimaryKey)
                    return true;
            return false;
        }

        public bool IsTimeStampColumn(DataColumn column)
        {
            ObjectAttribute attribute = GetAttributeForColumn(column);
            if (attribute != null)
                if (attribute.IsTimeStamp == AttributeTimeStamp.TimeStamp)
                    return true;
            return false;
        }

        /// <summary>
        /// Scans the table columns in order and keeps the first one mapped to a primary-key
        /// attribute.
        /// </summary>
        public DataColumn PrimaryKeyColumn
        {
            get
            {
                if (_primaryKeyColumn != null)
                    return _primaryKeyColumn;
                foreach (DataColumn column in Table.Columns)
                {
                    if (IsPrimaryKeyColumn(column))
                    {
                        _primaryKeyColumn = column;
                        break;
                    }
                }
                return _primaryKeyColumn;
            }
        }

        /// <summary>
        /// Lists the timestamp and auto-numbered columns. It walks only the attribute cache, so
        /// columns never passed to GetAttributeForColumn before the first read are left out, and
        /// the list is not rebuilt afterwards.
        /// </summary>
        public List<DataColumn> RequestColumnsAfterCommand
        {
            get
            {
                if (_requestColumnsAfterCommand == null)
                {
                    _requestColumnsAfterCommand = new List<DataColumn>();
                    foreach (DataColumn column in _columnAttributeMapping.Keys)
                    {
                        ObjectAttribute attribute = GetAttributeForColumn(column);
                        if (attribute != null && ((attribute.IsTimeStamp == AttributeTimeStamp.TimeStamp) || attribute.AutoNumbering))
                        {
                            _requestColumnsAfterCommand.Add(column);
                        }
                    }
                }
                return _requestColumnsAfterCommand;
            }
        }

        /// <summary>
        /// Finds and keeps the first timestamp column the same way PrimaryKeyColumn finds the key.
        /// </summary>
        public DataColumn TimeStampColumn
        {
            get
            {
                if (_timeStampColumn != null)
                    return _timeStampColumn;
                foreach (DataColumn column in Table.Columns)
                {
                    if (IsTimeStampColumn(column))
                    {
                        _timeStampColumn = column;
                        break;
                    }
                }
                return _timeStampColumn;
            }
        }
        /// <summary>
        /// Gets the DB column name for a DataTable column.
        /// </summary>
        /// <param name="column">DataTable column</param>
        /// <returns>DB table column name</returns>
        public string GetDbColumnName(DataColumn column)
        {
            ObjectAttribute attribute = GetAttributeForColumn(column);
            // An unmapped column gives null rather than throwing.
            if (attribute == null) return null;
            return attribute.StoredInSchemaDataAttribute.Name;
        }

        public AttributeType GetAttributeType(DataColumn column)
        {
            ObjectAttribute attribute = GetAttributeForColumn(column);
            // An unmapped column reports Unknown.
            if (attribute == null) return AttributeType.Unknown;
            return attribute.AttributeValueType;
        }

        /// <summary>
        /// Returns a DB length. Unmapped, blob and text columns give -1. String attributes double
        /// their attribute length, so 50 characters gives 100. Other types double the DataColumn's
        /// MaxLength instead.
        /// </summary>
        public int GetAttributeMaxLength(DataColumn column)
        {
            ObjectAttribute attribute = GetAttributeForColumn(column);
            if (attribute == null) return -1;
            switch (attribute.AttributeValueType)
            {
                case AttributeType.BlobType:
                case AttributeType.TextType:
                    return -1;
                case AttributeType.StringType:
                case AttributeType.StringTypeShort:
                    // Unicode characters have double length in DB
                    return attribute.AttributeLength * 2;
                default:
                    return column.MaxLength * 2;
            }
        }

        /// <summary>
        /// Caches the result per column instance, null results included, so each column is resolved
        /// against BaseClass at most once per command. Every other column lookup in these commands
        /// goes through here.
        /// </summary>
        internal ObjectAttribute GetAttributeForColumn(DataColumn column)
        {
            // look in the cache first
            ObjectAttribute attribute;
            if (_columnAttributeMapping.ContainsKey(column))
            {
                attribute = _columnAttributeMapping[column];
            }
            else
            {
                attribute = DataItemPropertyHelper.GetColumnAttribute(column, BaseClass);
                _columnAttributeMapping.Add(column, attribute);
            }
            return attribute;
        }

        /// <summary>
        /// Scans the columns linearly, comparing attributes with ==. As a side effect it fills the
        /// attribute cache for every column it passes.
        /// </summary>
        internal DataColumn GetColumnForAttribute(ObjectAttribute attribute)
        {
            if (attribute == null) return null;
            foreach (DataColumn column in Table.Columns)
            {
                if (GetAttributeForColumn(column) == attribute)
                {
                    return column;
                }
            }
            return null;
        }


        /// <summary>
        /// Fills ddId from the class's own protected key when BaseClass is a hard-protected class.
        /// Fills ciId from the first used-in type column that holds a protected id; the loop stops
        /// there, so later used-in types are not read. Returns true if either source found
        /// protection.
        /// </summary>
        protected bool IsProtected(DataRow row, ref Guid[] ciId, ref Guid[] ddId)
        {
            bool isProtected = false;

            ProtectedDataItems protectedDataItems = BaseClass.SchemaManager.ProtectedDataItems;

            //special case hard protected classes
            if (protectedDataItems.IsProtectedClass(BaseClass))
            {
                string keyName = protectedDataItems.GetProtectedAttributeName(BaseClass);
                isProtected = GetProtectedIds(keyName, row, BaseClass, null, ref ddId);
            }

            //find all protected usedintypes
            foreach (ObjectType usedInType in BaseClass.UsedInTypeTable)
            {
                string usedInTypeColumn = BaseClass.GetUsedInTypeColumnName(usedInType);
                if (GetProtectedIds(usedInTypeColumn, row, null, usedInType, ref ciId))
                {
                    isProtected = true;
                    break;
                }
            }
            return isProtected;
        }

        /// <summary>
        /// Reads the column's original and current Guid into the two slots. It checks slot 0 with
        /// the type or class context and slot 1 without it, and clears each slot whose state is
        /// NotSet, so callers keep only protected ids. When the column holds no Guid it returns
        /// false and leaves the slots as they were.
        /// </summary>
        private bool GetProtectedIds(string columnName, DataRow row, ObjectClass objectClass, ObjectType objectType, ref Guid[] ciId)
        {
            ProtectedDataItems protectedDataItems = BaseClass.SchemaManager.ProtectedDataItems;
            bool isProtected = false;
            if (TryGetAsGuid(columnName, row, ref ciId))
            {
                if (protectedDataItems.GetProtectionState(ciId[0], objectType == null ? (Guid?)null : objectType.ID, objectClass == null ? (Guid?)null : objectClass.ID, BaseClass.SchemaManager) != DataProtectionState.NotSet)
                {
                    isProtected = true;
                }
                else
                {
                    ciId[0] = Guid.Empty;
                }
                if (protectedDataItems.GetProtectionState(ciId[1]) != DataProtectionState.NotSet)
                {
                    isProtected = true;
                }
                else
                {
                    ciId[1] = Guid.Empty;
                }
            }
            return isProtected;
        }

        /// <summary>
        /// Reads the Original version for modified and deleted rows and the Current version for
        /// modified and added rows, because a deleted row has no current values and an added row
        /// has no original ones. Example: an added row holding X gives [Empty, X] and true. A
        /// missing, non-Guid or null column gives false.
        /// </summary>
        private bool TryGetAsGuid(string columnName, DataRow row, ref Guid[] id)
        {
            bool isGuid = false;
            if (Table.Columns.Contains(columnName))
            {
                DataColumn column = Table.Columns[columnName];
                if (column.DataType == typeof(Guid))
                {
                    if (row.RowState == DataRowState.Modified || row.RowState == DataRowState.Deleted)
                    {
                        if (!row.IsNull(column, DataRowVersion.Original))
                        {
                            id[0] = (Guid)row[column, DataRowVersion.Original];
                            isGuid = true;
                        }
                    }
                    if (row.RowState == DataRowState.Modified || row.RowState == DataRowState.Added)
                    {
                        if (!row.IsNull(column, DataRowVersion.Current))
                        {
                            id[1] = (Guid)row[column, DataRowVersion.Current];
                            isGuid = true;
                        }
                    }
                }
            }
            return isGuid;
        }

        /// <summary>
        /// Keyed by DataColumn instance and shared by every lookup this command makes.
        /// </summary>
        private readonly Dictionary<DataColumn, ObjectAttribute> _columnAttributeMapping =
            new Dictionary<DataColumn, ObjectAttribute>();

        /// <summary>
        /// Set by the first GetChangedRows(rowState) call and reused by every later one.
        /// </summary>
        private DataRow[] _changedRows;
    }
}
