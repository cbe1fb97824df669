using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Contracts.Platform.Journal;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.LicenseManager.BizLogic.Components
{
    /// <summary>
    /// Small helpers over the SPS data layer: running commands and plain SQL reads, building IN
    /// conditions, setting fields and writing journal entries.
    /// </summary>
    public static class DataLayerHelper
    {
        public static void ExecuteCommand(CommandBase command)
        {
            if (command != null)
            {
                command.Execute();
            }
        }

        /// <summary>
        /// Runs the command in its own transaction with the given isolation level.
        /// </summary>
        public static void ExecuteCommand(CommandBase command, IsolationLevel isolationLevel)
        {
            command.BeginTransaction(isolationLevel);
            try
            {
                command.Execute();
                command.CommitTransaction();
            }
            catch
            {
                command.RollBackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Runs a SQL statement and returns its first result table.
        /// </summary>
        public static DataTable ExecuteComand(string sql)
        {
            DataSet result = new DataSet();
            DirectDbCommand.FillDataSet(c => c.CommandText = sql, result, CurrentTransaction);
            return result.Tables.Count > 0 ? result.Tables[0] : new DataTable();
        }

        /// <summary>
        /// Appends a command to run after the given one; a missing command is skipped.
        /// </summary>
        public static void AppendCommand(CommandBase command, CommandBase commandToAppend)
        {
            if (command != null && commandToAppend != null)
            {
                command.Add(commandToAppend);
            }
        }

        /// <summary>
        /// "column IN ('v1','v2')"; with no values a condition no row meets.
        /// </summary>
        public static string BuildInCondition<T>(string column, IEnumerable<T> values)
        {
            List<T> list = values == null ? new List<T>() : values.Distinct().ToList();
            if (list.Count == 0)
            {
                return "1 = 0";
            }
            return string.Format("{0} IN ({1})", column, Join(",", list));
        }

        /// <summary>
        /// "column NOT IN ('v1','v2')"; with no values a condition every row meets.
        /// </summary>
        public static string BuildNotInCondition<T>(string column, IEnumerable<T> values)
        {
            List<T> list = values == null ? new List<T>() : values.Distinct().ToList();
            if (list.Count == 0)
            {
                return "1 = 1";
            }
            return string.Format("{0} NOT IN ({1})", column, Join(",", list));
        }

        /// <summary>
        /// The values quoted as SQL literals and joined by the separator.
        /// </summary>
        public static string Join<T>(string separator, IEnumerable<T> values)
        {
            return string.Join(separator, values.Select(v => "'" + EscapeASQLString(v) + "'"));
        }

        public static string EscapeASQLString(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// The first column of the first row of "SELECT columns FROM from WHERE where"; null when
        /// there is no row or the value is NULL.
        /// </summary>
        public static object GetValue(string from, string column, string where)
        {
            DataRow row = GetValues(from, column, where);
            if (row == null || row[0] == DBNull.Value)
            {
                return null;
            }
            return row[0];
        }

        public static int GetIntValueOrZero(string from, string column, string where)
        {
            object value = GetValue(from, column, where);
            return value == null ? 0 : Convert.ToInt32(value);
        }

        /// <summary>
        /// The first row of "SELECT columns FROM from WHERE where", or null.
        /// </summary>
        public static DataRow GetValues(string from, string columns, string where)
        {
            DataRowCollection rows = GetValuesCollection(from, columns, where);
            return rows.Count == 0 ? null : rows[0];
        }

        public static DataRowCollection GetValuesCollection(string from, string columns, string where = null)
        {
            return GetValuesCollection(BuildSelect(from, columns, where));
        }

        public static DataRowCollection GetValuesCollection(string sql)
        {
            return ExecuteComand(sql).Rows;
        }

        public static int GetRecordCount(string from, string where)
        {
            return GetIntValueOrZero(from, "COUNT(*)", where);
        }

        public static bool IsObjectEmpty(SPSObject spsObject)
        {
            return spsObject == null || spsObject.IsEmpty;
        }

        /// <summary>
        /// True when the loaded request found no row.
        /// </summary>
        public static bool IsObjectEmpty(FragmentRequestBase request)
        {
            if (request == null || request.DataSet == null || !request.DataSet.Tables.Contains(request.SelectTableName))
            {
                return true;
            }
            return request.DataSet.Tables[request.SelectTableName].Rows.Count == 0;
        }

        public static bool IsObjectEmpty(object value)
        {
            return value == null;
        }

        /// <summary>
        /// Sets a field; null becomes DBNull. A field that already holds the value is left alone,
        /// so the row is not marked changed.
        /// </summary>
        public static void SetField(DataRow row, string name, object value)
        {
            object newValue = value ?? DBNull.Value;
            if (!Equals(row[name], newValue))
            {
                row[name] = newValue;
            }
        }

        /// <summary>
        /// Sets a reference field; an empty id takes the default id.
        /// </summary>
        public static void SetField(DataRow row, string name, Guid value, Guid defaultValue)
        {
            SetField(row, name, value == Guid.Empty ? defaultValue : value);
        }

        /// <summary>
        /// Sets a reference of the object; an empty id clears it.
        /// </summary>
        public static void SetRef(SPSObject spsObject, string className, string attributeName, Guid value)
        {
            SetField(spsObject[className], attributeName, value == Guid.Empty ? (object)null : value);
        }

        public static SPSObject CopyObject(SPSObject source)
        {
            return CopyObject(source, (Func<string, bool>)null);
        }

        /// <summary>
        /// A new object with the data of the source, without the fragments named.
        /// </summary>
        public static SPSObject CopyObject(SPSObject source, string[] fragmentsNotToCopy)
        {
            return CopyObject(source, name => !fragmentsNotToCopy.Contains(name));
        }

        /// <summary>
        /// A new object with the data of the source; a fragment for which copyFragment returns
        /// false is not copied.
        /// </summary>
        public static SPSObject CopyObject(SPSObject source, Func<string, bool> copyFragment)
        {
            SPSObject copy = source.CreateCopy(true);
            if (copyFragment != null)
            {
                List<string> removed = copy.ObjectDataSet.Tables.Cast<DataTable>().Select(t => t.TableName).Where(name => !copyFragment(name)).ToList();
                foreach (string name in removed)
                {
                    copy.RemoveClassTable(name);
                }
            }
            return copy;
        }

        public static Guid AddEntryToJournal(Guid typeId, Guid objectId, ActivityAction action, Guid creator, JournalEntryParameterCollection parameters)
        {
            return JournalManager.AddJournalEntry(CreateJournalEntry(typeId, objectId, action, creator, parameters));
        }

        /// <summary>
        /// Writes the same entry into the journal of every object of the class that meets the
        /// condition.
        /// </summary>
        public static void AddEntryToMultipleJournals(ActivityAction action, Guid creator, JournalEntryParameterCollection parameters, Guid classId, string condition)
        {
            ExecuteCommand(GetMultipleEntriesInsertToJournalCommand(action, creator, parameters, classId, condition));
        }

        public static InsertQueryCommand GetMultipleEntriesInsertToJournalCommand(ActivityAction action, Guid creator, JournalEntryParameterCollection parameters, Guid classId, string condition)
        {
            InsertQueryCommand command = new InsertQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName(JournalManager.JournalClassName),
                "UsedInType, TypeID, ActivityAction, CreatedDate, Creator, VisibleInPortal, SolutionParams", true, classId,
                "[Expression-ObjectID], [Expression-TypeID], @ActivityAction, @CreatedDate, @Creator, 0, @SolutionParams", condition);
            command.AsqlParameters.Add("@ActivityAction", (int)action);
            command.AsqlParameters.Add("@CreatedDate", DateTime.UtcNow);
            command.AsqlParameters.Add("@Creator", creator);
            command.AsqlParameters.Add("@SolutionParams", (parameters ?? new JournalEntryParameterCollection()).Serialize());
            return command;
        }

        /// <summary>
        /// One command writing the entries; an entry equal to one before it (same object, type,
        /// entry type and parameters) is written once.
        /// </summary>
        public static InsertQueryCommand GetMultipleDistinctEntriesInsertToJournalCommand(IEnumerable<JournalEntry> entries)
        {
            List<JournalEntry> distinct = new List<JournalEntry>();
            HashSet<string> keys = new HashSet<string>();
            foreach (JournalEntry entry in entries)
            {
                if (keys.Add(string.Join("|", entry.ObjectId, entry.ObjectTypeId, entry.EntryType, entry.Parameters.Serialize())))
                {
                    distinct.Add(entry);
                }
            }
            InsertQueryCommand command = null;
            for (int i = 0; i < distinct.Count; i++)
            {
                JournalEntry entry = distinct[i];
                InsertQueryCommand insert = new InsertQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName(JournalManager.JournalClassName),
                    "UsedInType, TypeID, ActivityAction, CreatedDate, Creator, VisibleInPortal, SolutionParams", true, SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"),
                    string.Format("[Expression-ObjectID], @TypeID{0}, @ActivityAction{0}, @CreatedDate{0}, @Creator{0}, @VisibleInPortal{0}, @SolutionParams{0}", i),
                    string.Format("[Expression-ObjectID] = @ObjectId{0}", i));
                insert.AsqlParameters.Add("@TypeID" + i, entry.ObjectTypeId);
                insert.AsqlParameters.Add("@ActivityAction" + i, entry.EntryType);
                insert.AsqlParameters.Add("@CreatedDate" + i, DateTime.UtcNow);
                insert.AsqlParameters.Add("@Creator" + i, entry.Creator.HasValue ? (object)entry.Creator.Value : DBNull.Value);
                insert.AsqlParameters.Add("@VisibleInPortal" + i, entry.VisibleInPortal);
                insert.AsqlParameters.Add("@SolutionParams" + i, entry.Parameters.Serialize());
                insert.AsqlParameters.Add("@ObjectId" + i, entry.ObjectId);
                if (command == null)
                {
                    command = insert;
                }
                else
                {
                    command.Add(insert);
                }
            }
            return command;
        }

        internal static JournalEntry CreateJournalEntry(Guid typeId, Guid objectId, ActivityAction action, Guid creator, JournalEntryParameterCollection parameters)
        {
            JournalEntry entry = new JournalEntry(objectId, typeId, (int)action);
            entry.Creator = creator;
            if (parameters != null)
            {
                foreach (JournalEntryParameter parameter in parameters)
                {
                    entry.Parameters.Add(parameter);
                }
            }
            return entry;
        }

        private static string BuildSelect(string from, string columns, string where)
        {
            string sql = string.Format("SELECT {0} FROM {1}", columns, from);
            if (!string.IsNullOrEmpty(where))
            {
                sql += " WHERE " + where;
            }
            return sql;
        }

        private static SPSTransaction CurrentTransaction
        {
            get { return SPSTransactionScope.NoActiveTransaction ? null : SPSTransaction.Current; }
        }
    }
}
