/*
 * Answers the IHistory queries against the [History] tables of the default database through
 * DirectDbCommand. A caller first lists the data-object rows a transaction touched, then asks for
 * the attribute logs of each row by its ID. ReadLog turns each log row into a ScalarLog or a
 * RelationLog by whether the row has a relation change type. HistoryController exposes the worker
 * to EngineProxy as one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Engines.Workers.History.Report;
using talnerex.SPS.History.Consolidator;

namespace talnerex.SPS.Engines.Workers.History
{
    /// <summary>
    /// Reads the consolidated history from the [History] schema of the default database (the layout
    /// the data layer's history schema migration writes).
    /// </summary>
    public class HistoryWorker : EngineWorker, IHistory
    {
        /// <summary>
        /// COUNT(*) OVER() is evaluated before TOP, so each row carries the total number of
        /// matching objects, not the number returned.
        /// </summary>
        private const string AffectedObjectsSql = @"SELECT TOP (@MaxCount) o.ID, COUNT(*) OVER() FROM [History].[TransactionCurrentDataObject] o
INNER JOIN [History].[TransactionCurrent] t ON o.TransactionId = t.InternalID
WHERE t.ID = @TransactionID AND (@ObjectID = '00000000-0000-0000-0000-000000000000' OR o.ObjectID = @ObjectID)
ORDER BY o.ID";

        private const string LogsSql = @"SELECT AttributeID, RelationChangeType, OldValueString, NewValueString, OldValueID, NewValueID
FROM [History].[TransactionCurrentDataAttribute] WHERE TransactionDataObjectID = @ObjectID";

        /// <summary>
        /// With 250 matching objects and maxCount 100, it returns 100 objects and affected is 250.
        /// With no rows, affected stays 0.
        /// </summary>
        public AffectedObject[] QueryTransactionAffectedObjects(Guid transactionID, Guid objectID, int maxCount, out int affected)
        {
            var objects = new List<AffectedObject>();
            int count = 0;
            DirectDbCommand.ExecuteReader(command =>
            {
                command.CommandText = AffectedObjectsSql;
                AddParameter(command, "@MaxCount", DbType.Int32, maxCount);
                AddParameter(command, "@TransactionID", DbType.Guid, transactionID);
                AddParameter(command, "@ObjectID", DbType.Guid, objectID);
            }, reader =>
            {
                objects.Add(new AffectedObject { ID = Convert.ToInt64(reader[0]) });
                // Every row holds the same total, so overwriting it per row is harmless.
                count = Convert.ToInt32(reader[1]);
            });
            affected = count;
            return objects.ToArray();
        }

        /// <summary>
        /// The ID is an AffectedObject.ID from QueryTransactionAffectedObjects, matched against
        /// TransactionDataObjectID.
        /// </summary>
        public Log[] QueryTransactionLogs(long affectedObjectID)
        {
            var logs = new List<Log>();
            DirectDbCommand.ExecuteReader(command =>
            {
                command.CommandText = LogsSql;
                AddParameter(command, "@ObjectID", DbType.Int64, affectedObjectID);
            }, reader => logs.Add(ReadLog(reader)));
            return logs.ToArray();
        }

        /// <summary>A row with a RelationChangeType is a relation change, else a changed value.</summary>
        internal static Log ReadLog(IDataRecord row)
        {
            Log log;
            // Column indexes follow the select list of LogsSql; column 1 is RelationChangeType, so
            // changing the query's column order breaks this mapping.
            if (row.IsDBNull(1))
            {
                log = new ScalarLog
                {
                    OldValue = row.IsDBNull(2) ? null : Convert.ToString(row[2]),
                    NewValue = row.IsDBNull(3) ? null : Convert.ToString(row[3])
                };
            }
            else
            {
                log = new RelationLog
                {
                    RelationChangeType = (RelationChangeType)Convert.ToInt32(row[1]),
                    OldValueID = row.IsDBNull(4) ? Guid.Empty : (Guid)row[4],
                    NewValueID = row.IsDBNull(5) ? Guid.Empty : (Guid)row[5]
                };
            }
            // AttributeID is read without a null check, so every log row must have one.
            log.AttributeID = (Guid)row[0];
            return log;
        }

        private static void AddParameter(DbCommand command, string name, DbType type, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }

    /// <summary>Hosts the history worker for EngineProxy (one shared worker).</summary>
    public class HistoryController : EngineController
    {
        protected override Type WorkerType => typeof(HistoryWorker);

        /// <summary>
        /// The worker has no instance fields, so one instance can serve all callers.
        /// </summary>
        protected override bool UseSharedWorker => true;
    }
}
