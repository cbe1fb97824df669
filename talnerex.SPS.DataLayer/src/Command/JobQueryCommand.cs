using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Profiling;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using System;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Command
{
    #region JobCommands

    /// <summary>
    /// This jobquery is used to fillup the profile table. For example it is used to get the mappings between a source system and valnonex.
    /// It determines the "new", "removed" and "current" records
    /// </summary>
    public class JobQueryCommand : UpdateCommand
    {

        #region cstr

        /// <summary>
        /// Constructor of the Class
        /// </summary>
        /// <param name="targetClassID">The ID of the resultset class</param>
        /// <param name="whereStatement">The where statement of the query</param>
        public JobQueryCommand(Guid targetClassID, string whereStatement)
            : this(targetClassID, whereStatement, SPSDataEngine.Instance().GetSchemaManagerForActualContext())
        {
        }

        /// <summary>
        /// Each state change is added as a child command in the order below; nothing is run here,
        /// and ExecuteInternal stays empty.
        /// </summary>
        internal JobQueryCommand(Guid targetClassID, String whereStatement, SchemaManager schemaManager)
            : base(schemaManager)
        {
            if (!schemaManager.ContainsClass(targetClassID))
            {
                throw new SPSDataEngineException(typeof(JobQueryCommand), "TargetClassIDNotFound", targetClassID);
            }
            ObjectClass resClass = schemaManager.GetClass(targetClassID);

            // The result-set class must point at a reference class, because new rows are copied
            // from it and removal is judged against it.
            ObjectClass tmpReferenceClass = schemaManager.GetClass(resClass.ReferenceClassID);
            if (tmpReferenceClass == null)
            {
                throw new SPSDataEngineException(typeof(JobQueryCommand), "TargetClassNoReferenceClass", targetClassID);
            }

            // delete all records with Query_State == 1 (removed)
            DeleteQueryCommand delCmd = new DeleteQueryCommand(targetClassID, "Query_State=1");
            // Rows already marked removed are purged first, so only states 0 and 2 are left for
            // the steps that follow.
            Add(delCmd);

            // various things need to be done in this order: 

            // all records with Query_State == 2 (inserted) become current (Query_State == 0)
            string updateQuery = "Query_State=2";
            // Rows inserted by the last run (state 2) become current before the removal check, so
            // they are tested against the reference list like older rows.
            UpdateQueryCommand cmdUpdate = new UpdateQueryCommand(targetClassID, "Query_State", "0 AS Current", updateQuery, UpdateQueryCommand.UniqueError.Check, schemaManager);
            Add(cmdUpdate);

            // all remaining and non-existing are removed and today's date is used
            string removeQuery;
            if (!String.IsNullOrEmpty(whereStatement))
            {
                // A current row is removed when its reference record is gone or no longer matches
                // the filter; the filter is wrapped in NOT (...) so its own ORs stay grouped.
                removeQuery = "Query_State=0 AND Query_ReferenceClassID[<ID IS NULL OR NOT (" + whereStatement + ")]";
            }
            else
            {
                removeQuery = "Query_State=0 AND Query_ReferenceClassID[<ID IS NULL]";
            }
            UpdateQueryCommand cmdRemove = new UpdateQueryCommand(targetClassID, "Query_State, Query_RemoveDate", "1 AS Removed, GetDate() AS Query_RemoveDate", removeQuery, UpdateQueryCommand.UniqueError.Check, schemaManager);
            Add(cmdRemove);

            // all remaining Records are new and today's date is used
            string insertNewQuery;
            if (!String.IsNullOrEmpty(whereStatement))
            {
                // Only reference records with no matching result-set row are inserted; this runs
                // after the removal step so that a row removed here is not added back in the same
                // job.
                insertNewQuery = "(" + whereStatement + ") AND ResultSet_" + resClass.Name + ".<ID IS NULL";
            }
            else
            {
                insertNewQuery = "ResultSet_" + resClass.Name + ".<ID IS NULL";
            }
            // New rows take the reference ID, state 2 and today's date; on the next run they
            // become current.
            InsertQueryCommand cmdInsertNew = new InsertQueryCommand(targetClassID, "Query_ReferenceClassID, Query_State, Query_NewDate", true, resClass.ReferenceClassID, "ID AS id, 2 AS Inserted, GetDate() AS Query_NewDate", insertNewQuery, schemaManager);
            Add(cmdInsertNew);
        }

        #endregion

        #region command execution

        /// <summary>
        /// Does nothing itself; the work lies in the child commands added in the constructor.
        /// </summary>
        internal override void ExecuteInternal()
        {
        }


        #endregion
    }

    #endregion
}
