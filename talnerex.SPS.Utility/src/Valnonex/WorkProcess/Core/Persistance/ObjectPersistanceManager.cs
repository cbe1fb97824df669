/*
 * Persists the work items of one queue as rows of SPSProcessQueueClassItem, keyed by the queue
 * object id given at construction. Save inserts a binary-serialized item as Waiting, SetState
 * moves a row to another state, and LoadPending reads back every row not yet Processed, oldest
 * first. Every command goes through DirectDbCommand with typed parameters from AddParameter, and
 * each statement filters on the queue object id, so queues sharing the table never touch each
 * other's rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Valnonex.Common;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.SPS.DataLayer.Command;

namespace Valnonex.WorkProcess.Core.Persistance
{
    /// <summary>
    /// Stores the work items of one queue (keyed by the queue object id) in the process queue
    /// table of the database, so items survive a restart; through the data layer's direct
    /// commands, with parameters.
    /// </summary>
    public class ObjectPersistanceManager
    {
        private static readonly ILog _log = LogFactory.GetLog(typeof(ObjectPersistanceManager));

        private const string InsertSql =
            "INSERT INTO [SPSProcessQueueClassItem] ([ID], [QueueObjectID], [Name], [Priority], [State], [Data], [CreatedDate]) " +
            "VALUES (@ID, @QueueObjectID, @Name, @Priority, @State, @Data, @CreatedDate)";

        private const string UpdateStateSql =
            "UPDATE [SPSProcessQueueClassItem] SET [State] = @State WHERE [ID] = @ID AND [QueueObjectID] = @QueueObjectID";

        /// <summary>
        /// Any state other than Processed counts as pending, so rows left Running when the process
        /// stopped come back and run again; CreatedDate keeps insertion order.
        /// </summary>
        private const string SelectPendingSql =
            "SELECT [ID], [Data] FROM [SPSProcessQueueClassItem] WHERE [QueueObjectID] = @QueueObjectID AND [State] <> @State " +
            "ORDER BY [CreatedDate]";

        private readonly Guid _queueObjectId;

        public ObjectPersistanceManager(Guid queueObjectId)
        {
            _queueObjectId = queueObjectId;
        }

        public Guid QueueObjectId
        {
            get { return _queueObjectId; }
        }

        public virtual void Save(IWorkItem workItem)
        {
            // Serializing before the command runs means an item that cannot be serialized throws
            // before any row is written.
            var data = Serialize(workItem);
            DirectDbCommand.ExecuteNonQuery(command =>
            {
                command.CommandText = InsertSql;
                AddParameter(command, "@ID", DbType.Guid, workItem.Id);
                AddParameter(command, "@QueueObjectID", DbType.Guid, _queueObjectId);
                AddParameter(command, "@Name", DbType.String, (object)workItem.Name ?? DBNull.Value);
                AddParameter(command, "@Priority", DbType.Int32, (int)workItem.Priority);
                // A new row always starts as Waiting; later states come only from SetState.
                AddParameter(command, "@State", DbType.Int32, (int)WorkItemState.Waiting);
                AddParameter(command, "@Data", DbType.Binary, data);
                AddParameter(command, "@CreatedDate", DbType.DateTime, DateTime.UtcNow);
            });
        }

        public virtual void SetState(Guid workItemId, WorkItemState state)
        {
            // Matching on both ids means an item id from another queue updates no row; the
            // affected count is not checked, so that case passes silently.
            DirectDbCommand.ExecuteNonQuery(command =>
            {
                command.CommandText = UpdateStateSql;
                AddParameter(command, "@State", DbType.Int32, (int)state);
                AddParameter(command, "@ID", DbType.Guid, workItemId);
                AddParameter(command, "@QueueObjectID", DbType.Guid, _queueObjectId);
            });
        }

        /// <summary>
        /// The items of this queue not processed yet (waiting, or running when the process
        /// stopped), oldest first. A stored item that can no longer be read is logged and marked
        /// processed.
        /// </summary>
        public virtual IList<IWorkItem> LoadPending()
        {
            // All rows are collected first and deserialized after the reader is done, so the
            // SetState call below runs as its own command rather than inside the open reader.
            var rows = new List<KeyValuePair<Guid, byte[]>>();
            DirectDbCommand.ExecuteReader(command =>
            {
                command.CommandText = SelectPendingSql;
                AddParameter(command, "@QueueObjectID", DbType.Guid, _queueObjectId);
                AddParameter(command, "@State", DbType.Int32, (int)WorkItemState.Processed);
            }, reader => rows.Add(new KeyValuePair<Guid, byte[]>(reader.GetGuid(0), (byte[])reader[1])));

            var result = new List<IWorkItem>();
            foreach (var row in rows)
            {
                try
                {
                    result.Add(Deserialize(row.Value));
                }
                catch (Exception ex)
                {
                    _log.Error("Work queue {0}: stored work item {1} cannot be read and is skipped.", ex, _queueObjectId, row.Key);
                    // Marking the unreadable row Processed drops it from every later LoadPending,
                    // so a corrupt row is logged once instead of on each resume.
                    SetState(row.Key, WorkItemState.Processed);
                }
            }
            return result;
        }

        protected static byte[] Serialize(IWorkItem workItem)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, workItem);
                return stream.ToArray();
            }
        }

        protected static IWorkItem Deserialize(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                // The cast throws when the stored object is not an IWorkItem; LoadPending catches
                // that like any other read error.
                return (IWorkItem)new BinaryFormatter().Deserialize(stream);
            }
        }

        private static void AddParameter(DbCommand command, string name, DbType type, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            // A null value is not turned into DBNull here; callers pass DBNull.Value themselves,
            // as Save does for Name.
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
