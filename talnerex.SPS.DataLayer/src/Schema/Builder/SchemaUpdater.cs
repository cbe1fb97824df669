/*
 * Brings a stored internal schema up to version 1.MinorMax, one step per call. CheckUpdate reads
 * the stored version from the SchemaManager under a reader lock, picks the next minor and runs
 * Update under a writer lock. Update sends most minors through one serializable transaction: it
 * runs the step method, rewrites the single SchemaVersion row and saves. Minors 4, 27 and 45
 * instead run their own chains of transactions and record the version themselves. Step methods
 * change the database through SchemaBuilderObjectClass and keep the SchemaBuilder caches (Classes,
 * Relations, Index, Types) in line through AddOnlyToCollection. CheckEqualVersion is the separate
 * strict test that the stored version equals the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnonex.Common;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Builder.Hierarchie;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Staging;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.History;

namespace talnerex.SPS.DataLayer.Schema.Builder
{
    using talnerex.SPS.DataLayer.Schema.Internal.DataProtection;
    using System.Data;

    /// <summary>
    /// Applies the internal schema one version step at a time. Each call to Update moves the stored
    /// version forward by one step or one group of steps and records the new number.
    /// </summary>
    internal class SchemaUpdater
    {
        /// <summary>
        /// Shared logger for the class. Only CheckUpdate writes to it, with one Info entry for each
        /// step it starts, so a run over many versions leaves one log line per call.
        /// </summary>
        static readonly ILog Log = LogFactory.GetLog();

        /// <summary>
        /// MajorMax and MinorMax are the target version. Raising MinorMax needs a matching case in
        /// Update, or the new minor hits the default branch and throws.
        /// </summary>
        internal const int MajorMax = 1;
        /// <summary>
        /// With the value 76, a database at 1.75 runs exactly one more step, case 76, on the next
        /// call. After that, CheckUpdate finds nothing left to do and CheckEqualVersion accepts the
        /// stored version.
        /// </summary>
        internal const int MinorMax = 76;

        /// <summary>
        /// Throws unless the stored version is exactly 1.MinorMax. Both older and newer schemas are
        /// rejected here.
        /// </summary>
        internal static void CheckEqualVersion(int major, int minor)
        {
            // Major is compared with the literal 1 and not with MajorMax; both are 1 here. With
            // MinorMax 76 only 1.76 passes, while 1.75, 1.77 and any 0.x version all reach the
            // throw.
            if (major != 1 || minor != MinorMax)
            {
                // The exception receives four numbers: the stored pair first, then the target
                // pair. For example, a stored 1.74 reports 1, 74, 1, 76.
                throw new SPSDataEngineException(typeof(SchemaUpdater),
                "SchemaVersionConflict2", major, minor, MajorMax, MinorMax);
            }
        }

        /// <summary>
        /// Runs at most one update step per call. A caller must call again until this returns false
        /// to reach MinorMax, because only startMinor is applied and not the whole range.
        /// </summary>
        internal static bool CheckUpdate(SPSDataEngine engine, SchemaManager manager)
        {
            // Stays false when no step runs, for example when the stored version is already
            // 1.MinorMax. A caller that loops on this result therefore stops once the target is
            // reached.
            bool disableHistory = false;

            // A reader lock with -1 is held while the version is read. A writer lock is taken
            // inside it for the update itself.
            using (new SchemaReaderLock(engine.SchemaLock, -1))
            {
                // A database newer than this code is refused rather than downgraded.
                if (manager.VersionMain == 1 && manager.VersionMinor > MinorMax)
                {
                    throw new SPSDataEngineException(typeof(SchemaUpdater), "SchemaVersionConflict");
                }

                // Major 0 means no schema version has been recorded yet. The first step then
                // builds the version class through minor 0.
                if (manager.VersionMain == 0 || manager.VersionMain == 1 && manager.VersionMinor < MinorMax)
                {
                    // Because && binds tighter than ||, the condition above reads as major 0, or
                    // major 1 with minor below MinorMax. A stored major of 2 or more matches
                    // neither this test nor the newer-version check.
                    int startMinor;
                    if (manager.VersionMain == 0)
                    {
                        // Starting at minor 0 runs UpdateTo1_0, which creates the SchemaVersion
                        // class. The row written afterwards holds 1.0, so a later call that reads
                        // 1.0 starts at minor 1.
                        startMinor = 0;
                    }
                    else
                    {
                        // The next step after the stored one. For example, stored 1.74 gives
                        // startMinor 75, which the grouped case 74/75 handles and records as 75.
                        startMinor = manager.VersionMinor + 1;
                    }

                    if (startMinor <= MinorMax)
                    {
                        // The first value logged is the stored minor and the second is the step
                        // about to run, not the final target.
                        Log.Info(
                            "Internal DataLayer Schema is updated from version {0} to {1}.", manager.VersionMinor, startMinor);

                        // The writer lock is taken while the reader lock is still held, and the
                        // nested using blocks release it first. A throw from Update leaves both
                        // blocks and releases both locks.
                        using (new SchemaWriterLock(engine.SchemaLock))
                        {
                            // Major is always passed as 1, even when the stored major is 0,
                            // because the first step is minor 0 of major 1. Update's outer switch
                            // knows only major 1.
                            Update(engine, manager, 1, startMinor);

                            // The return value only signals that a step ran in this call. It is
                            // not derived from any history setting.
                            disableHistory = true;
                        }
                    }
                }

                // Also false, with no error, when the stored major is neither 0 nor 1: neither
                // branch above matches, so no step runs. CheckEqualVersion is the method that
                // rejects such a version.
                return disableHistory;
            }
        }

        /// <summary>
        /// Runs exactly the one step that major and minor name. Any major other than 1, or an
        /// unlisted minor, throws IllegalMajorMinorNumber inside the shared transaction. The catch
        /// then wraps it as ExceptionUpdating. The only lock taken here is the process-wide type
        /// lock. The schema writer lock comes from CheckUpdate, and the standalone minors take the
        /// type lock again inside their own methods.
        /// </summary>
        internal static void Update(SPSDataEngine engine, SchemaManager schemaManager, int major, int minor)
        {
            // The schema builder is the cached model of classes, relations, types and indexes.
            // Every step reads from it and also updates it through AddOnlyToCollection, so later
            // steps in the same process see what earlier steps added.
            var schemaBuilder = engine.GetSchemaBuilder();

            // Minors 4, 27 and 45 are handled outside the shared transaction below. Each of them
            // opens its own transactions and writes the version itself, so they must never fall
            // through to the switch.
            if (major == 1 && minor == 4)
            {
                UpdateTo14_13(schemaBuilder, schemaManager);
            }
            else if (major == 1 && minor == 27)
            {
                UpdateTo127_126(schemaBuilder, schemaManager);
            }
            else if (major == 1 && minor == 45)
            {
                UpdateTo145_144(schemaBuilder, schemaManager);
            }
            else
            {
                // The process-wide lock on the engine type keeps two threads from running schema
                // steps at once within this process. It does not coordinate with other processes.
                lock (typeof(SPSDataEngine))
                {
                    // Every switch step and the version record share this one serializable
                    // transaction. A failure in either leaves the stored version unchanged.
                    using (var spsTransaction =
                    new SPSTransaction(System.Data.IsolationLevel.Serializable))
                    {
                        // The installation timeout applies to every command sent through this
                        // transaction. Several steps run long ALTER scripts or data migrations
                        // that would exceed a normal command timeout.
                        spsTransaction.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
                        // History context is ignored so that metadata changes made by the update
                        // are not themselves written to history.
                        spsTransaction.IgnoreHistoryContext = true;

                        // The object-class builder is bound to this transaction, and every switch
                        // step issues its DDL and DML through it or its CommandBuilder. It is
                        // nested inside the transaction's using block, so it is disposed before
                        // the transaction is.
                        using (var schemaBuilderObjectClass =
                            new SchemaBuilderObjectClass(schemaManager, spsTransaction, schemaBuilder))
                        {

                            // Both the switch and the final SaveChanges sit inside the try. A
                            // failure at any point, including an unknown minor, therefore reaches
                            // the catch, which marks the transaction inconsistent.
                            try
                            {
                                // Always true here. SaveChanges therefore runs for every step
                                // routed through the switch.
                                var saveChanges = true;

                                // Only major 1 has steps. For any other major, the outer default
                                // throws before UpdateSchemaVersion or SaveChanges can run.
                                switch (major)
                                {
                                    case 1:
                                        switch (minor)
                                        {
                                            //Version increment
                                            case 0:
                                                // Entry step for a database with no recorded
                                                // version. UpdateTo1_0 creates the SchemaVersion
                                                // class that UpdateSchemaVersion below writes into
                                                // as 1.0, all in this transaction.
                                                UpdateTo1_0(engine.DatabaseName, schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 1:
                                                // UpdateTo11_10 sets Main 1 and Minor 1 in
                                                // SchemaVersion with its own UPDATE.
                                                // UpdateSchemaVersion below then rewrites the row as
                                                // 1.1 in the same transaction.
                                                UpdateTo11_10(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            // Minor 2 has no step method. Only the version row 1.2
                                            // is written.
                                            case 2:
                                                break;

                                            case 3:
                                                // One of the few steps that takes the database name.
                                                // UpdateTo13_12 formats that name into its UPDATE
                                                // statements to qualify the SchemaObjectTypeToClass
                                                // table.
                                                UpdateTo13_12(engine.DatabaseName, schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            // UpdateTo15_14 has an empty body, so this case only
                                            // records 1.5.
                                            case 5:
                                                UpdateTo15_14(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 6:
                                            case 7:
                                                // Reassigning minor makes UpdateSchemaVersion store
                                                // 7 even when the step started at 6. The next call
                                                // then starts at 8.
                                                minor = 7;
                                                // UpdateTo17_16 changes only the display expression
                                                // of the attribute class and writes it into the
                                                // class's internal object.
                                                UpdateTo17_16(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 8:
                                                // UpdateTo18_17 has an empty body, so minor 8
                                                // records 1.8 and does nothing else.
                                                UpdateTo18_17(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 9:
                                                // UpdateTo19_18 has an empty body, so minor 9
                                                // records 1.9 and does nothing else.
                                                UpdateTo19_18(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 10:
                                                // Adds the DBRelation column and the reference class
                                                // relation. Later steps that create relations pass
                                                // InternalDBRelation values that depend on this
                                                // column.
                                                UpdateTo110_19(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 11:
                                                // Adds the owner-to-language-class relation.
                                                // UpdateTo168_167 later reads OwnerOfLanguageClass
                                                // through it.
                                                UpdateTo111_110(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 12:
                                                // Adds RelationCascade and LanguageDependent
                                                // columns. UpdateTo115_114 below then marks
                                                // Description attributes as language dependent.
                                                UpdateTo112_111(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            // Minor 13 has no step. Only the version 1.13 is
                                            // written.
                                            case 13:
                                                break;

                                            case 14:
                                                // Adds the DisableHistory flag to the object class
                                                // table. UpdateTo168_167 later sets it to true for
                                                // selected classes.
                                                UpdateTo114_113(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 15:
                                                // Creates the SchemaObjectGroup class and its
                                                // relations. UpdateTo116_115 and UpdateTo117_116 at
                                                // minors 16 and 17 both expect it.
                                                UpdateTo115_114(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 16:
                                                // Relates object groups to meta info and culture
                                                // info. It needs the group class from minor 15.
                                                UpdateTo116_115(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 17:
                                                // Writes LanguageClass into cached DataRows only.
                                                // The SaveChanges after this switch runs in the same
                                                // transaction.
                                                UpdateTo117_116(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 18:
                                                // Removes the TimeStamp attribute from the version
                                                // class. This must happen before
                                                // UpdateSchemaVersion, which lists the version
                                                // columns explicitly.
                                                UpdateTo118_117(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 19:
                                                // Creates SchemaDataTableRule. UpdateTo124_123 and
                                                // UpdateTo136_135 add relations to it, and
                                                // UpdateTo175_174 queries its table.
                                                UpdateTo119_118(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 20:
                                                // Adds DatabaseName to the data connector class and
                                                // DisableHistory to the attribute class.
                                                UpdateTo120_119(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 21:
                                            case 22:
                                                // Same merging as for 6 and 7: entering at 21 runs
                                                // the 22 step and records 22, so the next call
                                                // starts at 23.
                                                minor = 22;
                                                UpdateTo122_121(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 23:
                                            case 24:
                                                // Entering at 23 runs the 24 step and records 24.
                                                // That step creates BasicSchemaObjectTreeStructure,
                                                // which UpdateTo127_126 and UpdateTo145_144 depend
                                                // on.
                                                minor = 24;
                                                UpdateTo124_123(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 25:
                                            // No reassignment here, so entering at 25 records 25
                                            // and the next call records 26.
                                            case 26:
                                                break;

                                            // Minor 27 never reaches this switch because Update
                                            // sends it to UpdateTo127_126 before the transaction
                                            // opens. Case 28 is therefore the first switch step
                                            // after that standalone step has recorded 1.27.
                                            case 28:
                                                UpdateTo128_127(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 29:
                                                // Adds the many-to-many relation between the index
                                                // and attribute classes. It has no existence check,
                                                // so it runs once per database.
                                                UpdateTo129_128(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 30:
                                                // Security work runs only when security is
                                                // initialized. The IDBase indexes on tree path
                                                // classes are added in either case.
                                                UpdateTo130_129(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 31:
                                                // Converts the attribute ID column of the attribute
                                                // rule class into a relation. It does nothing when
                                                // the relation already exists.
                                                UpdateTo131_130(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            // Minors 32 to 34 have no work. Entering at any of
                                            // them records 34 directly.
                                            case 32:
                                            case 33:
                                            case 34:
                                                minor = 34;
                                                break;

                                            case 35:
                                            case 36:
                                                minor = 36;
                                                // Entering at 35 or 36 runs the 36 step and records
                                                // 36.
                                                UpdateTo136_135(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 37:
                                            case 38:
                                            case 39:
                                                minor = 39;
                                                // Any of 37, 38 and 39 runs the security update once
                                                // and records 39.
                                                UpdateTo139_138(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 40:
                                            case 41:
                                                minor = 41;
                                                // Entering at 40 or 41 recreates the tree structure
                                                // procedures and records 41.
                                                UpdateTo141_140(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 42:
                                            case 43:
                                                minor = 43;
                                                // Entering at 42 or 43 recreates sps_GuidListHelper
                                                // and records 43.
                                                UpdateTo143_142(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            // Minor 44 has no step. After 1.44 is recorded, the
                                            // next call takes the standalone path for 45 in
                                            // Update.
                                            case 44:
                                                break;

                                            case 46:
                                                // First switch step after UpdateTo145_144. It relies
                                                // on the ParentChildClass relation that
                                                // UpdateTo145_144 adds.
                                                UpdateTo146_145(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 47:
                                                // Creates the staging import flag class and saves it
                                                // inside the step before the shared save runs.
                                                UpdateTo147_146(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 48:
                                                // Adds OnDemandLoad, reshapes Hidden on pickup
                                                // classes and rebuilds autonumber indexes.
                                                UpdateTo148_147(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 49:
                                            case 50:
                                                minor = 50;
                                                // Entering at 49 or 50 runs the protection level and
                                                // data protection step and records 50.
                                                UpdateTo150_149(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 51:
                                                // Widens the relation Name column to 250.
                                                UpdateTo151_150(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 52:
                                                // Removes staging types and classes, then rebuilds
                                                // security views and history procedures.
                                                UpdateTo152_151(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 53:
                                                // Adds CompatibilityLevel to the data connector
                                                // class.
                                                UpdateTo153_152(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 54:
                                                // Adds ArchiveSchema and then reapplies rules, tree
                                                // procedures and security triggers.
                                                UpdateTo154_153(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 55:
                                            case 56:
                                            case 57:
                                                minor = 57;
                                                // Any of 55, 56 and 57 rebuilds the autonumber
                                                // triggers once and records 57.
                                                UpdateTo157_156(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 58:
                                                // Updates archived security columns and security
                                                // views when security is initialized.
                                                UpdateTo158_157(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 59:
                                                // Refreshes the security trigger and touches
                                                // selected SPSCommonClassBase rows so they pass
                                                // through it.
                                                UpdateTo159_158(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 60:
                                                // Adds CustomPickupVersionDate only if it is
                                                // missing, so this step can run again.
                                                UpdateTo160_159(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 61:
                                                // Only refreshes the security trigger, and only when
                                                // security and SPSCommonClassBase are both present.
                                                UpdateTo161_160(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 62:
                                                // Widens Value and CustomValue of the meta info
                                                // class to SchemaMetaInfo.MaxValueSize.
                                                UpdateTo162_161(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 63:
                                                // Rebuilds the history schema through
                                                // SchemaBuilderHistory.MigrateToNewSchema when a
                                                // history connector exists.
                                                UpdateTo163_162(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 64:
                                                // Creates four table types with no existence check.
                                                // A second run in the same database fails here and
                                                // the catch rolls back the transaction.
                                                UpdateTo164_163(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 65:
                                                // Drops six security views and removes one class by
                                                // a fixed ID, if that class is present.
                                                UpdateTo165_164(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 66:
                                                // Adds the Hidden flags and HideMode. Step 73
                                                // assumes the same four core classes that this step
                                                // changes.
                                                UpdateTo166_165(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 67:
                                                // Rebuilds security views with a fresh read of the
                                                // security schema.
                                                UpdateTo167_166(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 68:
                                                // Drops history for selected language and relation
                                                // helper classes when a history connector exists.
                                                UpdateTo168_167(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 69:
                                                // Adds the Obsolete columns that UpdateTo170_169
                                                // reads at minor 70.
                                                UpdateTo169_168(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 70:
                                                // Removes staging schema for classes and relations
                                                // that are marked Obsolete.
                                                UpdateTo170_169(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 71:
                                                // Adds the Staging columns that UpdateTo172_171
                                                // fills at minor 72.
                                                UpdateTo171_170(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 72:
                                                // Copies staging membership into the Staging flags
                                                // through WriteContext.
                                                UpdateTo172_171(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 73:
                                                // Turns off language dependency for Description on
                                                // the four core classes.
                                                UpdateTo173_172(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            case 74:
                                            case 75:
                                                minor = 75;
                                                UpdateTo175_174(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;

                                            // Final step for MinorMax 76. After 1.76 is recorded,
                                            // the next CheckUpdate call returns false and
                                            // CheckEqualVersion passes.
                                            case 76:
                                                UpdateTo176_175(schemaBuilder, schemaManager, schemaBuilderObjectClass);
                                                break;
                                            // Reached for minors not listed, such as 4, 27 and 45
                                            // if they arrive here, or anything above 76. The step
                                            // is then aborted with no version change.
                                            default:
                                                throw new SPSSchemaBuilderException(
                                                    typeof(SchemaUpdater), "IllegalMajorMinorNumber");
                                        }



                                        // Schema Version Update
                                        UpdateSchemaVersion(engine.DatabaseName, major, minor, schemaBuilder, schemaBuilderObjectClass);

                                        // Reached only for major 1, after the step has run and the
                                        // version row has been rewritten inside the transaction.
                                        break;

                                    default:
                                        // Thrown for any major other than 1. UpdateSchemaVersion
                                        // is never reached for such majors, so the stored version
                                        // stays as it was.
                                        throw new SPSSchemaBuilderException(
                                            typeof(SchemaUpdater), "IllegalMajorMinorNumber");
                                }

                                if (saveChanges)
                                {
                                    // Flushes the step's pending schema metadata into the same
                                    // transaction before it is marked consistent. Several steps
                                    // also save part-way with their own SaveChanges calls, so that
                                    // columns exist before their SQL runs.
                                    schemaBuilderObjectClass.SaveChanges(false);
                                }

                                // Consistent is what lets the transaction commit on dispose. Only
                                // this path sets it to true.
                                spsTransaction.Consistent = true;
                            }
                            catch (Exception ex)
                            {
                                // Every failure is wrapped as ExceptionUpdating after the
                                // transaction is marked inconsistent. The original exception is
                                // kept as the inner exception.
                                spsTransaction.Consistent = false;

                                throw new SPSSchemaBuilderException(
                                   typeof(SchemaUpdater),
                                   ex, "ExceptionUpdating"
                                   );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recreates history triggers for data tables that carry more than three rules of types 1
        /// to 3 whose DbName matches the pattern. The trigger is rebuilt for the class owning the
        /// table's first data attribute.
        /// </summary>
        private static void UpdateTo175_174(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {

            // Filled from the reader callback and walked only after the command is disposed. No
            // reader is open while the triggers are rebuilt.
            List<Guid> dataTableIds = new List<Guid>();

            // The rule read uses a separate command from DirectDbCommand, not the step's
            // CommandBuilder, and sets the installation timeout on it.
            using (var command = DirectDbCommand.ConnectionCreator().CreateCommand())
            {
                command.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
                command.CommandType = System.Data.CommandType.Text;

                // In the LIKE pattern, [_] matches a literal underscore and a bare _ matches any
                // single character.
                command.CommandText = @"select count(*),BelongsToDataTable from SchemaDataTableRule
where RuleType in (1,2,3) and DbName like 'TR[_]H_[_]%'
group by BelongsToDataTable
having count(*) > 3";

                // The callback runs once per result row. Column 0 holds the count and is not read;
                // column 1 is the data table ID.
                DirectDbCommand.ExecuteReader(command, reader =>
                {
                    // Rules with no BelongsToDataTable group under NULL and are skipped.
                    if (reader.IsDBNull(1)) return;
                    var id = reader.GetGuid(1);
                    dataTableIds.Add(id);
                });
            }

            // One history builder serves every table in the list, all bound to the step's
            // object-class builder.
            SchemaBuilderHistory schemaBuilderHistory = new SchemaBuilderHistory(schemaBuilderObjectClass);
            foreach (var id in dataTableIds)
            {
                // Tables are resolved from the cached DataTableTable by ID, not re-read from the
                // database.
                var table = schemaManager.DataTableTable[id];
                // A table with no data attributes, or whose attribute chain ends in null, gets no
                // trigger.
                var objectClass = table.DataAttributes.FirstOrDefault()?.StoresSchemaObjectAttribute.BelongsToSchemaObjectClass;
                if (objectClass != null)
                {
                    // Runs once per qualifying table. If two tables of one class both match, that
                    // class's trigger is rebuilt twice.
                    schemaBuilderHistory.CreateHistoryTriggerForClass(objectClass);
                }
            }
        }

        /// <summary>
        /// The whole script is guarded by the existence of SchemaPreLoadOptimization. The three
        /// SchemaObjectAttribute and SchemaDataAttribute indexes are created only together with
        /// that table, so a rerun after the table exists adds nothing.
        /// </summary>
        private static void UpdateTo176_175(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // The type here only supplies the connector, the StoredIn of its class's first table,
            // on which the script runs.
            var type = schemaBuilder.Types.FromName("BasicSchemaObjectType");
            // The ID default uses newsequentialid, so rows inserted without an ID get increasing
            // GUIDs for the clustered key. IX_ProcessIdPreloaded is keyed on ProcessId and
            // includes SchemaId and SchemaType, so lookups by process get both values from the
            // index alone.
            schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(type.SchemaObjectType.SchemaObjectClass.FirstTable.StoredIn, @"
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[SchemaPreLoadOptimization]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[SchemaPreLoadOptimization](
	[ID] [uniqueidentifier] NOT NULL,
	[ProcessId] [uniqueidentifier] NOT NULL,
	[SchemaId] [uniqueidentifier] NOT NULL,
	[SchemaType] tinyint NOT NULL,
	CONSTRAINT [PK_SchemaPreLoadOptimization] PRIMARY KEY CLUSTERED 
	(
		[ID] ASC
	)
);
ALTER TABLE [dbo].[SchemaPreLoadOptimization] ADD  CONSTRAINT [DF_SchemaPreLoadOptimization_ID]  DEFAULT (newsequentialid()) FOR [ID];
CREATE NONCLUSTERED INDEX [IX_ProcessIdPreloaded] ON [dbo].[SchemaPreLoadOptimization]
(
	[ProcessId] ASC
)
INCLUDE([SchemaId],[SchemaType])
;
CREATE NONCLUSTERED INDEX [IX_SchemaObjectAttribute_BelongsToSchemaObjectClass] ON [dbo].[SchemaObjectAttribute]
(
	[BelongsToSchemaObjectClass] ASC
)
;
CREATE NONCLUSTERED INDEX [IX_SchemaObjectAttribute_ID_BelongsToSchemaObjectClass] ON [dbo].[SchemaObjectAttribute]
(
	[ID] ASC
) include ([BelongsToSchemaObjectClass])
;
CREATE NONCLUSTERED INDEX [IX_SchemaDataAttribute_BelongsToSchemaObjectAttribute] ON [dbo].[SchemaDataAttribute]
(
	[BelongsToSchemaObjectAttribute] ASC
) INCLUDE ([StoredInSchemaDataTable])
END");
        }


        /// <summary>
        /// Turns off language dependency for Description on the four core schema classes. Each of
        /// those classes must already have a Description attribute.
        /// </summary>
        private static void UpdateTo173_172(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {

            // Minor 66 adds Hidden, 69 adds Obsolete and 71 adds Staging to these same four
            // classes.
            var classes = new[] { "BasicSchemaObjectType", "BasicSchemaObjectClass", "BasicSchemaAttributeClass",
                        "BasicSchemaObjectRelation" };

            foreach (var className in classes)
            {
                var schemaClass = schemaBuilder.Classes.FromName(className);
                var description = schemaClass.AttributeCollection.FromName("Description");
                // Reverses for four of the five classes the SetLanguageDependencySPSAttribute call
                // made on Description in UpdateTo115_114. SchemaObjectGroup is not in this list
                // and keeps its setting.
                schemaBuilderObjectClass.RemoveLanguageDependencySPSAttribute(description);
            }
        }

        /// <summary>
        /// Adds a non-null Staging flag defaulting to 0 to the four core schema classes, so
        /// existing rows read as not staged. The local is named obsoleteColumn but holds the
        /// Staging column.
        /// </summary>
        private static void UpdateTo171_170(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {

            // Each tuple pairs a class name with a fixed GUID constant that becomes the new
            // column's ID, so the column has the same ID in every database.
            var classes = new[] {
                        (className: "BasicSchemaObjectType", column: ObjectType.StagingId),
                        (className: "BasicSchemaObjectClass", column: ObjectClass.StagingId),
                        (className: "BasicSchemaAttributeClass", column: ObjectAttribute.StagingId),
                        (className: "BasicSchemaObjectRelation", column: ObjectRelation.StagingId)
                    };

            foreach (var (className, column) in classes)
            {
                // The class comes from the manager, not the builder cache. The new attribute is
                // added to the database class but not to any cached AttributeCollection here.
                var schemaClass = schemaManager.GetClass(className);
                var obsoleteColumn = new SPSAttribute(column, "Staging", AttributeAllowNull.NotAllowNull,
                    AttributeType.BoolType, 0) { DefaultValue = 0 };
                // Must run before the next step, UpdateTo172_171, which sets Staging on types,
                // classes, attributes and relations and saves them.
                schemaBuilderObjectClass.AddSPSAttributeToClass(obsoleteColumn, schemaClass);
            }
        }

        /// <summary>
        /// Copies staging membership into the new Staging flags. Each object is saved through
        /// WriteContext after its flag is set.
        /// </summary>
        private static void UpdateTo172_171(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // ToList takes a snapshot so UpdateSelf calls do not run against a live query.
            var stagedTypes =
                schemaManager.ObjectTypes.Where(c => c.IsSchemaObject == InternalType.Staging).ToList();
            // A staged type flags both itself and its main object class, and each is written
            // separately through WriteContext.
            foreach (var type in stagedTypes)
            {
                type.Staging = true;
                type.UpdateSelf(schemaManager.WriteContext);
                type.SchemaObjectClass.Staging = true;
                type.SchemaObjectClass.UpdateSelf(schemaManager.WriteContext);
            }
            var stagedClasses =
                schemaManager.ObjectClasses.Where(c => c.IsSchemaObject == InternalType.Staging).ToList();
            // For each staged class, its attributes are written before the class itself.
            foreach (var objectClass in stagedClasses)
            {
                // Every attribute of a staged class is flagged. A related relation is flagged too
                // unless it is itself a staging relation, which the loop below covers.
                foreach (var attribute in objectClass.AttributeTable)
                {
                    attribute.Staging = true;
                    attribute.UpdateSelf(schemaManager.WriteContext);
                    if (attribute.ImplementedRelation != null &&
                        !(attribute.ImplementedRelation.IsSchemaObject == InternalType.Staging))
                    {
                        attribute.ImplementedRelation.Staging = true;
                        attribute.ImplementedRelation.UpdateSelf(schemaManager.WriteContext);
                    }
                }
                objectClass.Staging = true;
                objectClass.UpdateSelf(schemaManager.WriteContext);
            }
            var stagedRelations =
                schemaManager.ObjectRelations.Where(c => c.IsSchemaObject == InternalType.Staging).ToList();
            foreach (var objectRelations in stagedRelations)
            {
                // Gathers the four possible attribute sides of the relation so that one loop can
                // flag each side that exists.
                var relationAttributes = new[]
                {
                            objectRelations.LeftAttribute,
                            objectRelations.RightAttribute,
                            objectRelations.LeftNMAttribute,
                            objectRelations.RightNMAttribute
                        };
                foreach (var relationAttribute in relationAttributes)
                {
                    // Relations can lack some of the four sides, for example the NM attributes on
                    // a relation that is not many-to-many.
                    if (relationAttribute == null)
                    {
                        continue;
                    }
                    relationAttribute.Staging = true;
                    relationAttribute.UpdateSelf(schemaManager.WriteContext);
                }
                // The relation itself is flagged after its attribute sides.
                objectRelations.Staging = true;
                objectRelations.UpdateSelf(schemaManager.WriteContext);
            }

        }

        /// <summary>
        /// Removes staging schema for classes and for relations without a type relation once they
        /// are marked obsolete. Entries missing from the builder collections are skipped rather
        /// than raising an error.
        /// </summary>
        private static void UpdateTo170_169(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // ToList fixes the set before any removal starts, so the loop does not enumerate the
            // live collection while staging schema is being removed.
            var obsoleteClasses =
                schemaManager.ObjectClasses.Where(c => c.Obsolete).ToList();

            foreach (var objectClass in obsoleteClasses)
            {
                // ContainsKey is checked first because the indexer on the next line is used
                // without a guard.
                if (!schemaBuilder.Classes.ContainsKey(objectClass.ID)) continue;
                StagingSchemaType.RemoveStagingSchema(schemaBuilder.Classes[objectClass.ID], schemaBuilderObjectClass);
            }
            // Only relations with NoTypeRelation are processed. Obsolete relations that carry a
            // type relation are left alone.
            var obsoleteRelations =
                schemaManager.ObjectRelations.Where(r => r.Obsolete && r.TypeRelation == TypeRelation.NoTypeRelation).ToList();
            foreach (var objectRelation in obsoleteRelations)
            {
                if (!schemaBuilder.Relations.ContainsKey(objectRelation.ID)) continue;
                StagingSchemaType.RemoveStagingSchema(schemaBuilder.Relations[objectRelation.ID],
                    schemaBuilderObjectClass);
            }
        }

        /// <summary>
        /// Adds a non-null Obsolete flag defaulting to 0 to the four core schema classes. Step 70
        /// reads this flag, so this step must come first.
        /// </summary>
        private static void UpdateTo169_168(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {

            // Same shape as step 71: one not-null Boolean per core class with default 0, so
            // existing rows read as not obsolete.
            var classes = new[] { (className: "BasicSchemaObjectType", column: ObjectType.ObsoleteId),
                        (className: "BasicSchemaObjectClass", column: ObjectClass.ObsoleteId),
                        (className: "BasicSchemaAttributeClass", column: ObjectAttribute.ObsoleteId),
                        (className: "BasicSchemaObjectRelation", column: ObjectRelation.ObsoleteId)
            };
            foreach (var (className, column) in classes)
            {
                var schemaClass = schemaManager.GetClass(className);
                var obsoleteColumn = new SPSAttribute(column, "Obsolete", AttributeAllowNull.NotAllowNull,
                    AttributeType.BoolType, 0) { DefaultValue = 0 };
                // The manager's class object is passed, not a cached SPSClass, and the cached
                // collections are not updated.
                schemaBuilderObjectClass.AddSPSAttributeToClass(obsoleteColumn, schemaClass);
            }
        }

        /// <summary>
        /// Only applies when a history connector exists. History is dropped for two kinds of class:
        /// language classes whose owner has history disabled, and relation helper classes where no
        /// attribute's other side keeps history.
        /// </summary>
        private static void UpdateTo168_167(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            if (schemaManager.GetHistoryConnector() != null)
            {
                // One history builder is shared by every class the loop changes.
                var schemaBuilderHistory = new SchemaBuilderHistory(schemaBuilderObjectClass);

                foreach (var objectClass in schemaManager.Classes)
                {
                    // Example: a relation helper class whose two attributes point to other sides
                    // that both have DisableHistory true makes Any return false, so its history is
                    // dropped. If either side keeps history, the class keeps it.
                    if ((objectClass.ClassType == ObjectClassType.LanguageClass &&
                        objectClass.OwnerOfLanguageClass.DisableHistory) ||
                        (objectClass.ClassType == ObjectClassType.BasicSchemaRelationHelperClass &&
                        !objectClass.AttributeTable.Any(a =>
                        {
                            // An attribute with no other side counts as not keeping history.
                            var otherSide = a.RelationOtherSide;
                            return otherSide != null && !otherSide.DisableHistory;
                        })
                        ))
                    {
                        // The trigger is removed before its table is dropped, and only then is the
                        // flag saved. After this, the class is no longer treated as having
                        // history.
                        schemaBuilderHistory.RemoveHistoryTrigger(objectClass);
                        // The history table dropped is the one named after the class's
                        // MainTableName.
                        schemaBuilderHistory.DropTable(objectClass, objectClass.MainTableName);
                        objectClass.DisableHistory = true;
                        objectClass.UpdateSelf(schemaManager.WriteContext);
                    }
                }
            }
        }


        /// <summary>
        /// Rebuilds security views only when security is initialized. The security schema is
        /// re-read first so the views reflect the current rules.
        /// </summary>
        private static void UpdateTo167_166(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            if (schemaManager.IsSecurityInitialized)
            {
                // The security schema is read with the step's own transaction, so it sees the
                // uncommitted changes of this update run.
                schemaManager.SecurityManager.ReadSecuritySchema(schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
                var securitySchema = new SecuritySchemaBuilder(schemaManager,
                    schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
                // The same sequence of read, create views, then save also appears in the steps for
                // minors 50, 52 and 58.
                securitySchema.CreateSecurityViews(schemaBuilderObjectClass);
                securitySchema.SaveSecuritySchema();
            }
        }

        /// <summary>
        /// The six view drops are each guarded by IF EXISTS, so the script can run on databases
        /// that lack some of them.
        /// </summary>
        private static void UpdateTo165_164(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // The class is used only to choose the connector, its first table's StoredIn, on which
            // the DROP VIEW batch runs.
            var schemaObjectType = schemaManager.GetClass("BasicSchemaObjectType");
            // All six drops go in one batch and run before the class below is removed.
            schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(schemaObjectType.FirstTable.StoredIn,
                "IF EXISTS(select * from sys.views WHERE name='uvw_PLSC_Access_Execute_Rule')  DROP VIEW [dbo].[uvw_PLSC_Access_Execute_Rule];" +
                "IF EXISTS(select * from sys.views WHERE name='uvw_PLSC_Access_Execute_Global_Rule')  DROP VIEW [dbo].[uvw_PLSC_Access_Execute_Global_Rule];" +
                "IF EXISTS(select * from sys.views WHERE name='uvw_PLSC_Access_Execute')  DROP VIEW [dbo].[uvw_PLSC_Access_Execute];" +
                "IF EXISTS(select * from sys.views WHERE name='uvw_PLSC_Access_Execute_Global')  DROP VIEW [dbo].[uvw_PLSC_Access_Execute_Global];" +
                "IF EXISTS(select * from sys.views WHERE name='uvw_PLSC_Access_Tabulator_Rule')  DROP VIEW [dbo].[uvw_PLSC_Access_Tabulator_Rule];" +
                "IF EXISTS(select * from sys.views WHERE name='uvw_PLSC_Access_Tabulator')  DROP VIEW [dbo].[uvw_PLSC_Access_Tabulator];");

            // A fixed class ID, used only as a key into the builder cache.
            var plscAccessExecuteGlobalRuleClass = new Guid("{87F79599-70EB-4e7d-A647-94753A25022A}");
            // The class is removed only if it is present, so a database without it passes.
            if (schemaBuilder.Classes.ContainsKey(plscAccessExecuteGlobalRuleClass))
            {
                // The cached SPSClass instance is passed, not a new one built from the manager.
                schemaBuilderObjectClass.RemoveSPSClass(schemaBuilder.Classes[plscAccessExecuteGlobalRuleClass]);
            }
        }

        /// <summary>
        /// Adds non-null Hidden flags defaulting to 0 to the four core classes. It also adds
        /// HideMode to the version class.
        /// </summary>
        private static void UpdateTo166_165(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // Fixed GUID constants for each class give the Hidden column the same ID in every
            // database.
            var classes = new[] { (className: "BasicSchemaObjectType", column: ObjectType.HiddenId),
                        (className: "BasicSchemaObjectClass", column: ObjectClass.HiddenId),
                        (className: "BasicSchemaAttributeClass", column: ObjectAttribute.HiddenId),
                        (className: "BasicSchemaObjectRelation", column: ObjectRelation.HiddenId)
            };
            foreach (var (className, column) in classes)
            {
                var schemaClass = schemaManager.GetClass(className);
                var hiddenColumn = new SPSAttribute(column, "Hidden", AttributeAllowNull.NotAllowNull,
                    AttributeType.BoolType, 0) { DefaultValue = 0 };
                schemaBuilderObjectClass.AddSPSAttributeToClass(hiddenColumn, schemaClass);
            }

            // HideMode is a Boolean even though the GUID constant is named as a date attribute.
            var schemaVersion = schemaManager.GetClass(SchemaManager.VersionClassGuid);
            // HideMode lives on the version class beside Main and Minor. Being not null with a
            // default lets the INSERT in UpdateSchemaVersion, which does not list HideMode, still
            // succeed; that INSERT stores the default value each time it runs.
            var hideModeAttribute = new SPSAttribute(SchemaManager.HideModeDateAttributeGuid, "HideMode",
                AttributeAllowNull.NotAllowNull, AttributeType.BoolType, 0)
            { DefaultValue = 0 };
            schemaBuilderObjectClass.AddSPSAttributeToClass(hideModeAttribute, schemaVersion);
        }

        /// <summary>
        /// Only with a history connector. All classes are registered and then migrated together.
        /// ForceInternalSchema is set before any procedures are created.
        /// </summary>
        private static void UpdateTo163_162(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            if (schemaManager.GetHistoryConnector() != null)
            {
                var schemaBuilderHistory = new SchemaBuilderHistory(schemaBuilderObjectClass);
                // The force flag is set before CreateTransactionProcedures, so it applies to the
                // procedures as well as to the migration.
                schemaBuilderHistory.ForceInternalSchema = true;
                schemaBuilderHistory.CreateTransactionProcedures();

                // No DisableHistory filter is applied here. Every class in schemaManager.Classes
                // is passed to AddClass.
                foreach (var historyClass in schemaManager.Classes)
                {
                    schemaBuilderHistory.AddClass(historyClass);
                }

                schemaBuilderHistory.MigrateToNewSchema();
            }
        }

        /// <summary>
        /// Creates four table types used as ID lists. The script has no existence checks, so
        /// running it twice fails on the first type that already exists.
        /// </summary>
        private static void UpdateTo164_163(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            var schemaObjectType = schemaManager.GetClass("BasicSchemaObjectType");
            // Each type holds one not-null id column of a single SQL type: int, uniqueidentifier,
            // nvarchar(max) or datetime.
            schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(schemaObjectType.FirstTable.StoredIn,
                @"create type int_id_list as table (id int not null);create type uniqueidentifier_id_list as table (id uniqueidentifier not null);create type nvarchar_id_list as table (id nvarchar(max) not null);create type datetime_id_list as table (id datetime not null);");
        }

        /// <summary>
        /// Rewrites the single version row. Its HistoryVersion date is preserved.
        /// </summary>
        private static void UpdateSchemaVersion(string dataBaseName, int major, int minor, SchemaBuilder schemaBuilder,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // Schema Version Update

            var versionClass = schemaBuilder.Classes[SchemaManager.VersionClassGuid];
            // When the lookup yields no version class, the HistoryVersion part is skipped, but the
            // row rewrite below still runs.
            if (versionClass != null)
            {
                // HistoryVersion is added on first use. It is added to the database and also to
                // the cached collection, so later calls skip it.
                if (!versionClass.AttributeCollection.Contains(SchemaManager.HistoryVersionDateAttributeGuid))
                {
                    // HistoryVersion allows null, so the INSERT below can store a null
                    // @historyDate when the table was empty.
                    SPSAttribute timeStampAttribute = new SPSAttribute(SchemaManager.HistoryVersionDateAttributeGuid,
                        "HistoryVersion",
                        AttributeAllowNull.AllowNull,
                        AttributeType.DateType,
                        0, AttributeProxyRole.ForProxy, InternalType.BasicInternal, true);

                    schemaBuilderObjectClass.AddSPSAttributeToClass(timeStampAttribute, versionClass.SchemaObjectClass);

                    versionClass.AttributeCollection.AddOnlyToCollection(timeStampAttribute);
                }
            }

            // For example, major 1 and minor 22 produce VALUES with the version class ID, 1, 22,
            // the type's ID and @historyDate, written to [dataBaseName].dbo.SchemaVersion. Without
            // the type, no row is written and the caller still goes on.
            SPSType schemaObjectType = schemaBuilder.Types.FromName("BasicSchemaObjectType");
            if (schemaObjectType != null)
            {
                // The table is emptied and one row reinserted. Any extra rows collapse to one, and
                // the largest HistoryVersion among the old rows is kept. With no rows, the date is
                // NULL. The values are formatted straight into the SQL text.
                schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(schemaObjectType.SchemaObjectType.SchemaObjectClass.FirstTable.StoredIn, string.Format(@"
DECLARE @historyDate DATETIME
SET @historyDate = (SELECT MAX(HistoryVersion) FROM [{0}].dbo.SchemaVersion)
DELETE [{0}].dbo.SchemaVersion;
INSERT INTO [{0}].dbo.SchemaVersion (ID, Main, Minor, UsedInTypeBasicSchemaObjectType, HistoryVersion) VALUES ('{1}',{2},{3},'{4}', @historyDate);",
                    dataBaseName, SchemaManager.VersionClassID, major, minor, schemaObjectType.ID));
            }
        }

        /// <summary>
        /// Adds the tree structure class and its relations, the 1:n relation from data attribute to
        /// rule, and a number helper class. The helper is filled with the numbers 1 to 399.
        /// </summary>
        private static void UpdateTo124_123(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // Add Basic Helper Objects Class for ObjectTreeStructures

            var basicSchemaObjectClass = schemaBuilder.Classes.FromName("BasicSchemaObjectType");
            // The local basicSchemaObjectClass above holds the BasicSchemaObjectType class. It is
            // the class passed to the ForObjectType relation below.
            var basicSchemaAttributeClass = schemaBuilder.Classes.FromName("BasicSchemaAttributeClass");
            var basicSchemaObjectClassClass = schemaBuilder.Classes.FromName("BasicSchemaObjectClass");

            // The tree structure class gets a clustered primary key. The helper class later in
            // this step gets a non-clustered one.
            var classObjectTreeStructure = new SPSClass(
                ObjectTreeStructure.ObjectTreeStructureClassId, "BasicSchemaObjectTreeStructure",
                InternalType.Internal, ObjectClassType.BasicSchemaClass);
            var attributeObjectTreeStructureId = new SPSAttribute(ObjectTreeStructure.NameAttributeId,
                "Name", AttributeAllowNull.NotAllowNull, AttributeType.StringType, 400, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var attributeObjectTreeStructureAsqlBase = new SPSAttribute(ObjectTreeStructure.RootAsqlAttributeId,
                "RootAsql", AttributeAllowNull.AllowNull, AttributeType.StringType, 1000, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var attributeObjectTreeStructureAsqlNotFound = new SPSAttribute(ObjectTreeStructure.LostAndFoundAsqlAttributeId,
                "LostAndFoundAsql", AttributeAllowNull.AllowNull, AttributeType.StringType, 1000, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            // The three attributes go into the in-memory collection first, so AddSPSClass sees all
            // of them when it builds the class.
            classObjectTreeStructure.AttributeCollection.AddOnlyToCollection(attributeObjectTreeStructureId);
            classObjectTreeStructure.AttributeCollection.AddOnlyToCollection(attributeObjectTreeStructureAsqlBase);
            classObjectTreeStructure.AttributeCollection.AddOnlyToCollection(attributeObjectTreeStructureAsqlNotFound);
            // The database class is created first and only then added to the builder cache. Later
            // lookups in this step rely on that cache.
            schemaBuilderObjectClass.AddSPSClass(classObjectTreeStructure, PrimaryKeyIndex.PrimaryKeyClustered, true);
            schemaBuilder.Classes.AddOnlyToCollection(classObjectTreeStructure);

            // The three relations are created in the database and then cached, the same order used
            // for the class above.
            var relationForObjectType = new SPSRelation(
                ObjectTreeStructure.ForObjectTypeRelationId, "SchemaRelation-BasicSchemaObjectTreeStructure-ForObjectType",
                "UsedInObjectTreeStructure", basicSchemaObjectClass, "ForObjectType", classObjectTreeStructure,
                ObjectRelationType.OneToMany, InternalType.Internal);
            var relationParentObjectAttributeRelation = new SPSRelation(
                ObjectTreeStructure.ParentObjectAttributeRelationId, "SchemaRelation-BasicSchemaObjectTreeStructure-ParentObjectAttribute",
                "UsedAsParentObjectAttribute", basicSchemaAttributeClass,
                "ParentObjectAttribute", classObjectTreeStructure, ObjectRelationType.OneToMany, InternalType.Internal);
            var relationPathClassAttributeRelation = new SPSRelation(
                ObjectTreeStructure.PathClassRelationId, "SchemaRelation-BasicSchemaObjectTreeStructure-PathClass",
                "UsedAsPathClass", basicSchemaObjectClassClass,
                "PathClass", classObjectTreeStructure, ObjectRelationType.OneToMany, InternalType.Internal);
            var schemaBuilderObjectRelation = new SchemaBuilderObjectRelation(schemaBuilderObjectClass);
            schemaBuilderObjectRelation.AddSPSRelation(relationForObjectType);
            schemaBuilderObjectRelation.AddSPSRelation(relationParentObjectAttributeRelation);
            schemaBuilderObjectRelation.AddSPSRelation(relationPathClassAttributeRelation);
            schemaBuilder.Relations.AddOnlyToCollection(relationForObjectType);
            schemaBuilder.Relations.AddOnlyToCollection(relationParentObjectAttributeRelation);
            schemaBuilder.Relations.AddOnlyToCollection(relationPathClassAttributeRelation);

            // SchemaDatatableRule 1:n DataAttribute

            var schemaDataTableRuleClass = schemaBuilder.Classes[SchemaDataTableRule.ClassGuid];
            var schemaDataAttributeClass = schemaBuilder.Classes.FromName("BasicSchemaDataAttribute");

            // Rules already relate to data tables since minor 19. This adds a second
            // ZeroOrOneToMany relation, from data attributes.
            var relationDataTable2DataTableRule = new SPSRelation(
               SchemaDataTableRule.RelationToDataAttributeGuid,
               "SchemaDataTable2DataAttributeRule",
               "DataTableRules",
               schemaDataAttributeClass,
               "BelongsToDataAttribute",
               schemaDataTableRuleClass,
               ObjectRelationType.ZeroOrOneToMany,
               InternalType.Internal);

            schemaBuilderObjectRelation.AddSPSRelation(relationDataTable2DataTableRule);
            schemaBuilder.Relations.AddOnlyToCollection(relationDataTable2DataTableRule);


            // StructureHelperClass  for Number and Tree Change Number

            var classStructureHelper = new SPSClass(
               ObjectTreeStructure.StructureHelperClassId, "BasicSchemaStructure-Helper", InternalType.Internal, ObjectClassType.BasicSchemaClass)
            { DisableHistory = true };
            // Not null, so every helper row must carry a Number.
            var attributeNumberId = new SPSAttribute(ObjectTreeStructure.NumberAttributeId,
                "Number", AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);
            classStructureHelper.AttributeCollection.AddOnlyToCollection(attributeNumberId);
            schemaBuilderObjectClass.AddSPSClass(classStructureHelper, PrimaryKeyIndex.PrimaryKeyNotClustered, false);
            schemaBuilder.Classes.AddOnlyToCollection(classStructureHelper);

            // Data for Structure Helper
            var fragmentRequest = new FragmentRequestBase(classStructureHelper.ID, ColumnSelectOption.All, "")
            { RequestType = RequestType.Internal, IsSecured = IsSecured.Unsecured, IsTrivial = true };

            fragmentRequest.Load(schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
            // Constraints are off while rows are added to the loaded DataSet. Only ID and Number
            // are filled in.
            fragmentRequest.DataSet.EnforceConstraints = false;
            var table = fragmentRequest.DataSet.Tables[0];
            // The update command builder is bound to the step's transaction, so the 399 helper
            // rows commit or roll back with the rest of the step.
            var updateCommandBuilder = new UpdateCommandBuilder(schemaManager, schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
            // The loop runs i from 1 to 399, producing 399 rows. Number 400 is not included.
            for (int i = 1; i < 400; i++)
            {
                var row = table.NewRow();
                // Each row gets a new sequential GUID as its ID.
                row["ID"] = SequentialGuid.NewSqlGuid();
                row["Number"] = i;
                table.Rows.Add(row);
            }
            // UpdateUnsecure writes all added rows of the DataSet tables through the same
            // transaction.
            updateCommandBuilder.UpdateUnsecure(fragmentRequest.DataSet.Tables);

            var schemaBuilderIndex = new SchemaBuilderDataIndex(schemaBuilderObjectClass);
            // The index name joins the class name with the string form of the Number attribute's
            // GUID.
            var indexObjectTreeStructureNumberId = new SPSIndex(SequentialGuid.NewSqlGuid(), "BasicSchemaStructure-Helper" + ObjectTreeStructure.NumberAttributeId, InternalType.Internal, AttributeIndexType.UniqueIndex);
            indexObjectTreeStructureNumberId.Attributes = new SPSAttribute[] { attributeNumberId };
            // The unique index is built after the rows are written, so each Number must already be
            // distinct.
            schemaBuilderIndex.AddSPSIndex(indexObjectTreeStructureNumberId, false);
            schemaBuilder.Index.AddOnlyToCollection(indexObjectTreeStructureNumberId);

        }

        private static void SecurityBaseClasses(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
        }

        /// <summary>
        /// Builds the history base class and the history attribute class, and assigns them to
        /// SchemaHistoryType. The base class is mandatory and the attribute class optional-multi.
        /// </summary>
        internal static void UpdateTo12_11(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // History
            #region Schema Objects
            // -------------------------------------------------- Referenz Schema Objects ---------------------------------------------
            // History Base class itself
            var schemaObjectClass = new SPSClass(HistoryBase.BaseClassGuid, "SchemaHistoryBaseClass",
                                                  InternalType.Internal, ObjectClassType.BasicSchemaClass);
            // The protection level is set before AddSPSClass creates the class.
            schemaObjectClass.InternalProtectionLevel = ProtectionLevel.Internal;
            // History Base Attribut class itself
            var schemaObjectAttributeClass = new SPSClass(HistoryBase.AttributeClassGuid, "SchemaHistoryAttributeClass",
                                                  InternalType.Internal, ObjectClassType.BasicSchemaClass);
            schemaObjectAttributeClass.InternalProtectionLevel = ProtectionLevel.Internal;


            // Attributes of base class
            var schemaObjectAttributeClassID = new SPSAttribute(HistoryBase.BaseClassAttributeClassID,
                "ClassID", AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaObjectAttributeClassName = new SPSAttribute(HistoryBase.BaseClassAttributeClassName,
                "ClassName", AttributeAllowNull.AllowNull, AttributeType.StringType, 200, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaObjectAttributeTypeID = new SPSAttribute(HistoryBase.BaseClassAttributeTypeID,
                "TypeID", AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaObjectAttributeFragmentID = new SPSAttribute(HistoryBase.BaseClassAttributeFragmentID,
                "FragmentID", AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaObjectAttributeChangeType = new SPSAttribute(
                HistoryBase.BaseClassAttributeChangeType, "ChangeType",
                AttributeAllowNull.AllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaObjectAttributeTypeDescription = new SPSAttribute(
                HistoryBase.BaseClassAttributeTypeDescription, "TypeDescription",
                AttributeAllowNull.AllowNull, AttributeType.StringType, 500, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaObjectAttributeFragmentDescription = new SPSAttribute(
                HistoryBase.BaseClassAttributeFragmentDescription, "FragmentDescription",
                AttributeAllowNull.AllowNull, AttributeType.StringType, 500, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaObjectAttributeUserID = new SPSAttribute(
                HistoryBase.BaseClassAttributeUserID, "UserID",
                AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaObjectAttributeUserName = new SPSAttribute(
                HistoryBase.BaseClassAttributeUserName,
                "UserName", AttributeAllowNull.AllowNull, AttributeType.StringType, 100, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaObjectAttributeTransactionID = new SPSAttribute(
                HistoryBase.BaseClassAttributeTransactionID, "TransactionID",
                AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaObjectAttributeChangeDate = new SPSAttribute(
                HistoryBase.BaseClassAttributeChangeDate, "ChangeDate",
                AttributeAllowNull.AllowNull, AttributeType.DateType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);


            // Attributes of attribute class
            var schemaObjectAttributeClassAttributeID = new SPSAttribute(
                HistoryBase.AttributeClassAttributeAttributeID, "AttributeID",
                AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaObjectAttributeClassAttributeName = new SPSAttribute(
                HistoryBase.AttributeClassAttributeAttributeName, "AttributeName",
                AttributeAllowNull.AllowNull, AttributeType.StringType, 200, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaObjectAttributeClassOldValue = new SPSAttribute(
                HistoryBase.AttributeClassAttributeOldValue, "OldValue",
                AttributeAllowNull.AllowNull, AttributeType.StringType, 1000, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaObjectAttributeClassNewValue = new SPSAttribute(
                HistoryBase.AttributeClassAttributeNewValue, "NewValue",
                AttributeAllowNull.AllowNull, AttributeType.StringType, 1000, AttributeProxyRole.ForProxy, InternalType.Internal, false);


            // The base class gets eleven attributes and the attribute class four. Every one of
            // them allows null.
            schemaObjectClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeClassID);
            schemaObjectClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeClassName);
            schemaObjectClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeTypeID);
            schemaObjectClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeFragmentID);
            schemaObjectClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeChangeType);
            schemaObjectClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeTypeDescription);
            schemaObjectClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeFragmentDescription);
            schemaObjectClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeUserID);
            schemaObjectClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeUserName);
            schemaObjectClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeTransactionID);
            schemaObjectClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeChangeDate);

            schemaObjectAttributeClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeClassAttributeID);
            schemaObjectAttributeClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeClassAttributeName);
            schemaObjectAttributeClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeClassOldValue);
            schemaObjectAttributeClass.AttributeCollection.AddOnlyToCollection(schemaObjectAttributeClassNewValue);


            // Assign classes to type
            var schemaHistoryType = new SPSType(HistoryBase.TypeGuid, "SchemaHistoryType");
            schemaHistoryType.InternalProtectionLevel = ProtectionLevel.Internal;
            schemaHistoryType.IsInternalType = InternalType.BasicInternal;

            schemaHistoryType.ClassesManadatory.AddOnlyToCollection(schemaObjectClass);
            schemaHistoryType.ClassesOptionalMulti.AddOnlyToCollection(schemaObjectAttributeClass);


            // Classes must exist in the database and the cache before AddSPSType can link them to
            // the type.
            schemaBuilderObjectClass.AddSPSClass(schemaObjectClass, PrimaryKeyIndex.PrimaryKeyNotClustered, true);
            schemaBuilder.Classes.AddOnlyToCollection(schemaObjectClass);
            schemaBuilderObjectClass.AddSPSClass(schemaObjectAttributeClass, PrimaryKeyIndex.PrimaryKeyNotClustered, true);
            schemaBuilder.Classes.AddOnlyToCollection(schemaObjectAttributeClass);

            var schemaBuilderObjectType = new SchemaBuilderObjectType(schemaBuilderObjectClass);
            // AddSPSType receives a fresh sequential GUID as its second argument.
            schemaBuilderObjectType.AddSPSType(schemaHistoryType, SequentialGuid.NewSqlGuid());
            schemaBuilder.Types.AddOnlyToCollection(schemaHistoryType);
            #endregion
        }

        /// <summary>
        /// Creates the version class and adds Scale and Precision columns where missing. It also
        /// sets the DisplayExpression on the object class and links the version class to
        /// BasicSchemaObjectType.
        /// </summary>
        internal static void UpdateTo1_0(string database, SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            #region Schema Objects
            // -------------------------------------------------- Referenz Schema Objects ---------------------------------------------

            // VErsion Information
            SPSClass versionClass = new SPSClass(SchemaManager.VersionClassGuid, "SchemaVersion",
                                                 InternalType.BasicInternal, ObjectClassType.BasicSchemaClass);

            // Main defaults to 1 and Minor to 0, the same pair that UpdateSchemaVersion writes
            // right after this step.
            var mainVersionAttribute = new SPSAttribute(SchemaManager.MainVersionAttributeGuid, "Main",
                                                        AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.BasicInternal, false);
            mainVersionAttribute.DefaultValue = 1;
            var minorVersionAttribute = new SPSAttribute(SchemaManager.MinorVersionAttributeGuid, "Minor",
                                                         AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.BasicInternal, false);
            minorVersionAttribute.DefaultValue = 0;

            var customVersionAttribute = new SPSAttribute(
                SchemaManager.CustomVersionDateAttributeGuid, "CustomVersionDate",
                AttributeAllowNull.NotAllowNull, AttributeType.DateType, 0, AttributeProxyRole.ForProxy, InternalType.BasicInternal, false);
            // Local time at update run. Step 60 uses UTC for its own date.
            customVersionAttribute.DefaultValue = DateTime.Now;

            versionClass.AttributeCollection.AddOnlyToCollection(mainVersionAttribute);
            versionClass.AttributeCollection.AddOnlyToCollection(minorVersionAttribute);
            versionClass.AttributeCollection.AddOnlyToCollection(customVersionAttribute);

            #endregion

            // Private additional Scale and Precision fields will be obsolte in 2.0x versions
            if (!schemaManager.GetClass("BasicSchemaAttributeClass").AttributeTable.Contains("Scale"))
            {
                // Fixed GUIDs give each added column the same ID in every database. Each of the
                // four name checks lets the step skip a column that already exists.
                var scaleAttribute = new SPSAttribute(new Guid("3e88bd10-c88e-4635-84ef-ed51e84e9fe2"), "Scale",
                    AttributeAllowNull.AllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
                schemaBuilderObjectClass.AddSPSAttributeToClass(scaleAttribute,
                    schemaManager.GetClass("BasicSchemaAttributeClass"));
            }

            if (!schemaManager.GetClass("BasicSchemaAttributeClass").AttributeTable.Contains("Precision"))
            {
                var precisionAttribute = new SPSAttribute(new Guid("ec26e9af-7267-42db-9c5b-8214d78bb725"), "Precision",
                    AttributeAllowNull.AllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
                schemaBuilderObjectClass.AddSPSAttributeToClass(precisionAttribute,
                    schemaManager.GetClass("BasicSchemaAttributeClass"));
            }

            // The same pair of checks for the data attribute class, with its own two fixed GUIDs.
            if (!schemaManager.GetClass("BasicSchemaDataAttribute").AttributeTable.Contains("Scale"))
            {
                var scaleAttribute = new SPSAttribute(new Guid("74a0a4e0-9ea0-4b70-a035-ac9ee29da833"), "Scale",
                    AttributeAllowNull.AllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
                schemaBuilderObjectClass.AddSPSAttributeToClass(scaleAttribute,
                    schemaManager.GetClass("BasicSchemaDataAttribute"));
            }

            if (!schemaManager.GetClass("BasicSchemaDataAttribute").AttributeTable.Contains("Precision"))
            {
                var precisionAttribute = new SPSAttribute(new Guid("901ee21a-a58e-466e-a5d6-57751b830fdf"), "Precision",
                    AttributeAllowNull.AllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
                schemaBuilderObjectClass.AddSPSAttributeToClass(precisionAttribute,
                    schemaManager.GetClass("BasicSchemaDataAttribute"));
            }

            // The protection level is set before AddSPSClass, which creates the version class with
            // a clustered primary key.
            versionClass.InternalProtectionLevel = ProtectionLevel.Internal;
            schemaBuilderObjectClass.AddSPSClass(versionClass, PrimaryKeyIndex.PrimaryKeyClustered, true);
            schemaBuilder.Classes.AddOnlyToCollection(versionClass);

            SchemaBuilderObjectType schemaBuilderObjectType = new SchemaBuilderObjectType(schemaBuilderObjectClass);
            SPSClass schemaObjectClassClass = schemaBuilder.Classes.FromName("BasicSchemaObjectClass");


            // Set MetaInfo for SchemaObjectClass-Class
            schemaObjectClassClass.SPSMetaInfo.AddInternal("DisplayExpression", "Name");

            // Copies the meta info just added into the class's internal object, so the
            // DisplayExpression Name is stored there as well.
            SchemaBuilderPublicSchemaClass.SetMetaInfoToSchemaClass(schemaObjectClassClass, schemaObjectClassClass.InternalObject);

            SPSType basicSchmeObjectType = schemaBuilder.Types.FromName("BasicSchemaObjectType");
            // If the base type is missing, the version class is not attached to any type.
            if (basicSchmeObjectType != null)
            {
                // The version class is attached with ZeroOrOne cardinality, on-demand load
                // disabled and no protection level set.
                schemaBuilderObjectType.AddSPSClassToType(versionClass, basicSchmeObjectType.SchemaObjectType,
                    Cardinality.ZeroOrOne, OnDemandLoad.Disabled, ProtectionLevel.NotSet);
            }

            // Saved here as well as by the caller after the switch.
            schemaBuilderObjectClass.SaveChanges();

        }

        /// <summary>
        /// Sets the version to 1.1 directly, adds expression ID columns to custom classes, and adds
        /// Ordinal to the index-attribute relation class. It then cleans up index rows in memory.
        /// </summary>
        internal static void UpdateTo11_10(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // A fixed GUID that becomes the ID of the new Ordinal column below.
            Guid relationGuid = new Guid("{C8AFF912-75B2-4724-ADB7-B698E638133B}");

            // Update the version information
            SPSType schemaObjectType = schemaBuilder.Types.FromName("BasicSchemaObjectType");
            if (schemaObjectType != null)
            {
                // The database name here comes from the connector of the type's first table, not
                // from the engine's DatabaseName.
                schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(schemaObjectType.SchemaObjectType.SchemaObjectClass.FirstTable.StoredIn,
                   "UPDATE [" + schemaObjectType.SchemaObjectType.SchemaObjectClass.FirstTable.StoredIn.DatabaseName + "].dbo.SchemaVersion SET Main = 1, Minor = 1;");
            }


            // Add the Column 
            foreach (SPSClass spsClass in schemaBuilder.Classes)
            {
                // Only custom and custom common classes receive the expression object ID column.
                if (spsClass.ClassType == ObjectClassType.CustomClass ||
                    spsClass.ClassType == ObjectClassType.CustomCommonClass)
                {
                    schemaBuilderObjectClass.AddExpressionObjectIDColumn(spsClass);
                }
            }

            // Add the Column for Relation BasicSchemaAttributeClass2BasicSchemaDataIndex
            SPSClass indexContainsAttributeRelation = schemaBuilder.Classes.FromName("BasicSchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex");
            if (indexContainsAttributeRelation != null)
            {
                // Ordinal is not null with default 0, so existing relation rows get 0.
                var ordinalColumn = new SPSAttribute(relationGuid, "Ordinal", AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false) { DefaultValue = 0 };
                schemaBuilderObjectClass.AddSPSAttributeToClass(ordinalColumn, indexContainsAttributeRelation.SchemaObjectClass);
            }

            // Both tables come from the in-memory SchemaDataSet. This method issues no save for
            // the row changes made below.
            DataTable indexTable = schemaManager.SchemaDataSet.Tables["BasicSchemaDataIndex"];
            DataTable indexContainsAttributeTable = schemaManager.SchemaDataSet.Tables["BasicSchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex"];
            if (indexTable != null)
            {
                // Indexing by position while calling Delete works for loaded rows, because
                // DataRow.Delete on an unchanged row only marks it Deleted and leaves it in Rows.
                // A row added in this session would be removed outright and shift the positions.
                for (int i = 0; i < indexTable.Rows.Count; i++)
                {
                    DataRow indexRow = indexTable.Rows[i];
                    // Indexes with no attribute row are deleted. A null or empty Name is filled
                    // from DBName. This assumes the relation table exists whenever the index table
                    // does.
                    DataRow[] indexAttributes = indexContainsAttributeTable.Select("ContainsAttribute=Convert('" + indexRow["ID"]?.ToString() + "', 'System.Guid')");
                    if (indexAttributes.Length == 0)
                    {
                        // delete the unused index
                        indexRow.Delete();
                    }
                    else
                    {
                        // the view name was used in older versions
                        if (indexRow.IsNull("Name") || (string)indexRow["Name"] == "")
                        {
                            indexRow.BeginEdit();
                            indexRow["Name"] = indexRow["DBName"];
                            indexRow.EndEdit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets cardinality 1 for the ACE class and 0 for the ACL class within the ACL type.
        /// </summary>
        internal static void UpdateTo13_12(string database, SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // The class is used only to choose the connector. The table name
            // SchemaObjectTypeToClass is written directly into the SQL.
            ObjectClass dataTypeToClassClass = schemaManager.GetClass("BasicSchemaObjectTypeToClass");

            schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(
                dataTypeToClassClass.FirstTable.StoredIn,
                String.Format(@"UPDATE [{0}].dbo.SchemaObjectTypeToClass SET Cardinality = 1 WHERE RelatedSchemaObjectType = '{1}' AND 
RelatedSchemaObjectClass = '{2}'",
                database, AccessControlList.ACLTypeGuid, AccessControlEntry.ACEClassGuid));

            schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(
                dataTypeToClassClass.FirstTable.StoredIn,
                String.Format(@"UPDATE [{0}].dbo.SchemaObjectTypeToClass SET Cardinality = 0 WHERE RelatedSchemaObjectType = '{1}' AND 
RelatedSchemaObjectClass = '{2}'",
                database, AccessControlList.ACLTypeGuid, AccessControlList.ACLClassGuid));
        }

        /// <summary>
        /// Removes every tree structure in one transaction and re-adds them in a second. The list
        /// is copied first so the re-add uses the same set. Then version 1.27 is recorded in a
        /// third transaction.
        /// </summary>
        internal static void UpdateTo127_126(SchemaBuilder schemaBuilder, SchemaManager schemaManager)
        {
            // The same process-wide lock as Update's shared path, held here across all three
            // transactions and the version write.
            lock (typeof(SPSDataEngine))
            {
                List<ObjectTreeStructure> structures = new List<ObjectTreeStructure>(schemaManager.ObjectTreeStructures);

                using (var spsTransaction = new SPSTransaction(System.Data.IsolationLevel.Serializable))
                {
                    spsTransaction.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
                    spsTransaction.IgnoreHistoryContext = true;

                    var schemaBuilderHierarchie = new Hierarchie.SchemaBuilderObjectTreeStructure(schemaManager, spsTransaction,
                        schemaBuilder);
                    foreach (var objectTreeStructure in structures)
                    {
                        schemaBuilderHierarchie.RemoveStructure(objectTreeStructure);
                    }
                    // If RemoveStructure or SaveChanges throws, Consistent stays false, the
                    // exception leaves the method and no version is written.
                    schemaBuilderHierarchie.SaveChanges();
                    spsTransaction.Consistent = true;
                }

                // btree invalid in tsql version
                using (var spsTransaction = new SPSTransaction(System.Data.IsolationLevel.Serializable))
                {
                    // If this second transaction fails, the removals committed in the first one
                    // stay in place while the structures are not re-added.
                    spsTransaction.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
                    spsTransaction.IgnoreHistoryContext = true;

                    var schemaBuilderHierarchie = new Hierarchie.SchemaBuilderObjectTreeStructure(schemaManager, spsTransaction,
                        schemaBuilder);
                    foreach (var objectTreeStructure in structures)
                    {
                        schemaBuilderHierarchie.AddStructure(objectTreeStructure);
                    }
                    schemaBuilderHierarchie.SaveChanges();
                    spsTransaction.Consistent = true;
                }

                // This is the overload that swallows errors, so a failed version write leaves the
                // version at 26 and the step runs again on the next call.
                UpdateSchemaVersion(schemaBuilder, schemaManager, 1, 27);
            }
        }

        /// <summary>
        /// Adds ReadOnly with default 0. It is saved before the UPDATE so the column exists, then
        /// set to 1 where ValueType is 11 or IsTimeStamp is 0. Common rules are then reapplied to
        /// common classes.
        /// </summary>
        private static void UpdateTo128_127(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            SPSClass schemaAttributeClass = schemaBuilder.Classes.FromName("BasicSchemaAttributeClass");

            // A new sequential GUID, so the ReadOnly column's ID differs between databases.
            var readOnlyAttribute =
                new SPSAttribute(SequentialGuid.NewSqlGuid(), "ReadOnly", AttributeAllowNull.NotAllowNull, AttributeType.BoolType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false) { DefaultValue = 0 };
            schemaBuilderObjectClass.AddSPSAttributeToClass(readOnlyAttribute, schemaAttributeClass.SchemaObjectClass);
            // Also added to the builder cache, so later lookups by name find ReadOnly.
            schemaAttributeClass.AttributeCollection.AddOnlyToCollection(readOnlyAttribute);

            schemaBuilderObjectClass.SaveChanges();
            // With the literal 11, the text becomes Update <first table name> SET ReadOnly = 1
            // WHERE ValueType = 11 OR IsTimeStamp = 0. The table name is not bracketed.
            schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(schemaAttributeClass.SchemaObjectClass.FirstTable.StoredIn,
                string.Format("Update {0} SET ReadOnly = 1 WHERE ValueType = {1} OR IsTimeStamp = 0", schemaAttributeClass.SchemaObjectClass.FirstTable.Name, 11));


            var dbRule = new SchemaBuilderDbRules(schemaBuilderObjectClass);

            // Common rules are rebuilt only for CustomCommonClass classes, after the ReadOnly
            // values are set.
            foreach (var objectClass in schemaManager.Classes)
                if (objectClass.ClassType == ObjectClassType.CustomCommonClass)
                {
                    dbRule.AddCommonRulesToDb(objectClass, true, objectClass.FirstTable.StoredIn);
                }
        }

        /// <summary>
        /// Adds a many-to-many relation for attributes included in an index.
        /// </summary>
        private static void UpdateTo129_128(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            SPSClass attributeClass = schemaBuilder.Classes.FromName("BasicSchemaAttributeClass");
            SPSClass indexClass = schemaBuilder.Classes.FromName("BasicSchemaDataIndex");

            // Many-to-many, so one attribute can be included in several indexes. The relation ID
            // is a sequential GUID and differs between databases.
            var indexIncludesAttributeRelation = new SPSRelation(SequentialGuid.NewSqlGuid(),
                                                                 "IncludeAttribute", "IncludedInIndex",
                                                                 attributeClass, "IncludedAttribute", indexClass, ObjectRelationType.ManyToMany, InternalType.BasicInternal);

            var builderObjectRelations = new SchemaBuilderObjectRelation(schemaBuilderObjectClass);
            builderObjectRelations.AddSPSRelation(indexIncludesAttributeRelation);
            schemaBuilder.Relations.AddOnlyToCollection(indexIncludesAttributeRelation);
        }

        /// <summary>
        /// Security steps run only when security is initialized. An IDBase index with Path included
        /// is then added to tree path classes that lack one.
        /// </summary>
        private static void UpdateTo130_129(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            if (schemaManager.IsSecurityInitialized)
            {
                var securitySchemaBuilder = new SecuritySchemaBuilder(schemaManager, schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
                // The security schema is extended before the attribute rule type check below, so
                // BuildAttributeSecurityType runs against the extended schema.
                securitySchemaBuilder.ExtendSecuritySchema(schemaBuilderObjectClass);

                // Checked by ID in the builder cache. When the attribute rule class already
                // exists, neither the type nor its default rules are rebuilt.
                if (!schemaBuilder.Classes.Contains(SecurityConstants.PLSCAttributeRuleClassBase.Id))
                {
                    securitySchemaBuilder.BuildAttributeSecurityType(schemaBuilderObjectClass);
                    // Default rules are reset only for the attribute rule type that was just
                    // built.
                    schemaManager.SecurityManager.ResetSecurityRulesToDefault(
                        schemaManager.ObjectTypes[SecurityConstants.PLSCAttributeRuleTypeId],
                        schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
                }

                // Order: old tables are removed first, then the trigger is updated, then the views
                // are rebuilt.
                securitySchemaBuilder.RemoveOldSchemaTables(schemaBuilderObjectClass);
                securitySchemaBuilder.UpdateSecurityTrigger(schemaBuilderObjectClass);
                securitySchemaBuilder.CreateSecurityViews(schemaBuilderObjectClass);
            }

            var schemaBuilderDataIndexes = new SchemaBuilderDataIndex(schemaBuilderObjectClass);

            foreach (talnerex.SPS.DataLayer.Schema.Internal.ObjectTreeStructure objectTreeStructure in schemaManager.ObjectTreeStructures)
            {
                var idBaseAttribute = objectTreeStructure.PathClass.AttributeTable["IDBase"];
                // Skips path classes without IDBase, or where IDBase already belongs to an index,
                // so no duplicate index is created.
                if (idBaseAttribute == null || idBaseAttribute.BelongsToIndex.Count != 0 )
                {
                    continue;
                }
                var pathClass = schemaBuilder.Classes[objectTreeStructure.PathClass.ID];
                var idBaseSpsAttribute = pathClass.AttributeCollection.FromName("IDBase");
                var pathSpsAttribute = pathClass.AttributeCollection.FromName("Path");

                // A non-unique index named IdBaseIndex_ plus the class name, keyed on IDBase with
                // Path included.
                var indexIdBase = new SPSIndex(SequentialGuid.NewSqlGuid(), "IdBaseIndex_" + pathClass.Name, InternalType.Internal, AttributeIndexType.Index);
                indexIdBase.Attributes = new SPSAttribute[] { idBaseSpsAttribute };
                indexIdBase.IncludeAttributes.Add(pathSpsAttribute);
                // This index is not added to schemaBuilder.Index, unlike the indexes built in
                // several other steps.
                schemaBuilderDataIndexes.AddSPSIndex(indexIdBase, false);
            }
        }

        /// <summary>
        /// Turns the attribute ID column into a relation. The steps are: rename the old column to
        /// TempName, add the relation, copy the values back, then drop TempName.
        /// </summary>
        private static void UpdateTo131_130(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            if (schemaManager.IsSecurityInitialized)
            {
                // Runs only when the relation does not exist and the rule class does. A second run
                // finds the relation and does nothing.
                if (!schemaBuilder.Relations.Contains(SecurityConstants.PLSCAttributeRuleClassBase.AttributeIdRelationId)
                    && schemaBuilder.Classes.Contains(SecurityConstants.PLSCAttributeRuleClassBase.Id))
                {
                    SPSClass attributeRuleClass = schemaBuilder.Classes[SecurityConstants.PLSCAttributeRuleClassBase.Id];

                    var attributeId = attributeRuleClass.AttributeCollection.FromName(SecurityConstants.PLSCAttributeRuleClassBase.AttributeIdName);
                    if (attributeId != null)
                    {
                        // transform the attributeId into an relation
                        schemaBuilderObjectClass.RenameSPSAttribute(attributeId, "TempName");
                        // The cached attribute is renamed together with the column, so it keeps
                        // matching TempName for the removal below.
                        attributeId.Name = "TempName";
                        var attributeClass = schemaBuilder.Classes.FromName("BasicSchemaAttributeClass");
                        // The relation uses the old attribute's name as its column role. After
                        // AddSPSRelation, a column with the original name exists again, ready for
                        // the copy.
                        var relationAttributeId = new SPSRelation(SecurityConstants.PLSCAttributeRuleClassBase.AttributeIdRelationId,
                            SecurityConstants.PLSCAttributeRuleClassBase.AttributeIdRelationName,
                            SecurityConstants.PLSCAttributeRuleClassBase.AttributeSecurityRuleName, attributeClass,
                            SecurityConstants.PLSCAttributeRuleClassBase.AttributeIdName, attributeRuleClass, ObjectRelationType.OneToMany, InternalType.Internal)
                        { InternalDBRelation = DBRelation.NoRelation };
                        var builderObjectRelations = new SchemaBuilderObjectRelation(schemaBuilderObjectClass);
                        builderObjectRelations.AddSPSRelation(relationAttributeId);

                        // With table T and name N, this runs UPDATE dbo.[T] SET [N] = TempName,
                        // copying each row's old value into the relation column.
                        schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(attributeRuleClass.SchemaObjectClass.FirstTable.StoredIn,
                            string.Format("UPDATE dbo.[{0}] SET [{1}] = TempName", attributeRuleClass.SchemaObjectClass.FirstTable.Name, SecurityConstants.PLSCAttributeRuleClassBase.AttributeIdName));

                        // TempName is removed from the database and then from the cached
                        // collection by ID.
                        schemaBuilderObjectClass.RemoveSPSAttribute(attributeId, attributeRuleClass);
                        attributeRuleClass.AttributeCollection.RemoveOnlyFromCollection(attributeId.ID);
                    }
                }
            }
        }

        private static void SecurityBaseClasses2(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
                    SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
        }

        /// <summary>
        /// Adds the relation from object type to data table rule, the autonumber attribute
        /// relation, and the prefix and digit columns on the object type.
        /// </summary>
        private static void UpdateTo136_135(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            SPSClass basicObjecttype = schemaBuilder.Classes.FromName("BasicSchemaObjectType");
            // SchemaDataTableRule is looked up by name here. Other steps look it up by its GUID
            // key.
            SPSClass schemaDataTableRule = schemaBuilder.Classes.FromName("SchemaDataTableRule");

            SPSRelation relationSchemaDataTableRuleTypeId = new SPSRelation(
                SchemaDataTableRule.RelationToObjectType, "SchemaObjectType2DataTableRule",
                "DataTableRules", basicObjecttype, "BelongsToObjectType", schemaDataTableRule,
                ObjectRelationType.ZeroOrOneToMany, InternalType.Internal);

            var schemaBuilderObjectRelation = new SchemaBuilderObjectRelation(schemaBuilderObjectClass);
            schemaBuilderObjectRelation.AddSPSRelation(relationSchemaDataTableRuleTypeId);
            schemaBuilder.Relations.AddOnlyToCollection(relationSchemaDataTableRuleTypeId);
            #region BasicSchemaAutonumber

            SPSClass basicAttributeClass = schemaBuilder.Classes.FromName("BasicSchemaAttributeClass");

            // The autonumber relation links the attribute class and the object type class.
            SPSRelation typeSchemaAttributeAutoNumberRelation = new SPSRelation(
                ObjectType.AutoNumberAttributeRelationId, "SchemaObjectType2SchemaObjectAttribute",
                "UsedForAutoNumberInType", basicAttributeClass, "AutoNumberAttribute", basicObjecttype,
               ObjectRelationType.ZeroOrOneToMany, InternalType.Internal);

            schemaBuilderObjectRelation.AddSPSRelation(typeSchemaAttributeAutoNumberRelation);
            schemaBuilder.Relations.AddOnlyToCollection(typeSchemaAttributeAutoNumberRelation);

            // Prefix, up to 50 characters, and digit count both allow null, so existing types need
            // no values.
            var prefixColumn = new SPSAttribute(ObjectType.AutoNumberPrefixId, "AutoNumberPrefix", AttributeAllowNull.AllowNull, AttributeType.StringType, 50, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            schemaBuilderObjectClass.AddSPSAttributeToClass(prefixColumn, basicObjecttype.SchemaObjectClass);
            basicObjecttype.AttributeCollection.AddOnlyToCollection(prefixColumn);

            var digitColumn = new SPSAttribute(ObjectType.AutoNumberDigitsId, "AutoNumberDigit", AttributeAllowNull.AllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            schemaBuilderObjectClass.AddSPSAttributeToClass(digitColumn, basicObjecttype.SchemaObjectClass);
            basicObjecttype.AttributeCollection.AddOnlyToCollection(digitColumn);

            #endregion
        }

        /// <summary>
        /// Returns early when security is not initialized. Otherwise the schema is re-read before
        /// it is extended and saved.
        /// </summary>
        private static void UpdateTo139_138(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // An early return still lets Update record the version and save.
            if (!schemaManager.IsSecurityInitialized) return;
            schemaManager.SecurityManager.ReadSecuritySchema(schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
            var securitySchemaBuilder = new SecuritySchemaBuilder(schemaManager, schemaBuilderObjectClass.CommandBuilder.SPSTransaction);

            securitySchemaBuilder.ExtendSecuritySchema(schemaBuilderObjectClass);
            securitySchemaBuilder.UpdateSecurityTrigger(schemaBuilderObjectClass);
            securitySchemaBuilder.CreateSecurityViews(schemaBuilderObjectClass);
            securitySchemaBuilder.SaveSecuritySchema();
        }

        /// <summary>
        /// Recreates the stored procedures for every tree structure.
        /// </summary>
        private static void UpdateTo141_140(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            foreach (ObjectTreeStructure treeInfo in schemaManager.ObjectTreeStructures)
            {
                // A new tree builder for each structure, each bound to the step's object-class
                // builder and its transaction.
                var schemaBuilderHierarchie = new Hierarchie.SchemaBuilderObjectTreeStructure(schemaBuilderObjectClass);
                schemaBuilderHierarchie.RecreateStructureProcedures(treeInfo);
            }
        }

        /// <summary>
        /// Adds an Expression-ObjectID index to each class lacking one. Each class gets its own
        /// transaction, so classes done before a failure stay committed and are skipped on rerun.
        /// </summary>
        private static void UpdateTo14_13(SchemaBuilder schemaBuilder, SchemaManager schemaManager)
        {
            lock (typeof(SPSDataEngine))
            {
                // Each class gets its own transaction even when nothing is added. Those
                // transactions end without Consistent set.
                foreach (SPSClass spsClass in schemaBuilder.Classes)
                {
                    using (var spsTransaction = new SPSTransaction(System.Data.IsolationLevel.Serializable))
                    {
                        spsTransaction.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
                        spsTransaction.IgnoreHistoryContext = true;

                        using (var schemaBuilderDataIndex = new SchemaBuilderDataIndex(schemaManager, spsTransaction, schemaBuilder))
                        {

                            var exprIDCol = spsClass.AttributeCollection.FromName("Expression-ObjectID");
                            // A column that already belongs to an index is skipped, which is why a
                            // rerun passes over finished classes.
                            if (exprIDCol != null && !(exprIDCol.SchemaObjectAttribute.BelongsToIndex.Count > 0))
                            {
                                try
                                {
                                    // Create the Index
                                    var exprIDindex = new SPSIndex(SequentialGuid.NewSqlGuid(), string.Format("IX_ExpressionObjectID_{0}", spsClass.Name), InternalType.Internal, AttributeIndexType.Index);
                                    exprIDindex.Attributes = new SPSAttribute[] { exprIDCol };
                                    schemaBuilderDataIndex.AddSPSIndex(exprIDindex, false);
                                    // Add to Cache
                                    schemaBuilder.Index.AddOnlyToCollection(exprIDindex);

                                    schemaBuilderDataIndex.SaveChanges();

                                    spsTransaction.Consistent = true;
                                }
                                catch (Exception ex)
                                {
                                    spsTransaction.Consistent = false;

                                    throw new SPSSchemaBuilderException(
                                       typeof(SchemaUpdater),
                                       ex, "ExceptionUpdating"
                                       );
                                }
                            }
                        }
                    }
                }

                // Version 1.4 is recorded only after every class has passed.
                UpdateSchemaVersion(schemaBuilder, schemaManager, 1, 4);
            }
        }

        /// <summary>
        /// Records the version in its own transaction. Errors are not rethrown: the transaction is
        /// only marked inconsistent, and the caller sees success.
        /// </summary>
        private static void UpdateSchemaVersion(SchemaBuilder schemaBuilder, SchemaManager schemaManager, int versionMajor, int versionMinor)
        {
            // Update the version information
            using (var spsTransaction = new SPSTransaction(System.Data.IsolationLevel.Serializable))
            {
                // A separate transaction with the same settings as Update's, used by the
                // standalone steps.
                spsTransaction.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
                spsTransaction.IgnoreHistoryContext = true;

                using (var schemaBuilderObjectClass = new SchemaBuilderObjectClass(schemaManager, spsTransaction, schemaBuilder))
                {
                    try
                    {
                        // Takes the database name from the engine instance. Update's switch path
                        // passes engine.DatabaseName itself.
                        UpdateSchemaVersion(SPSDataEngine.Instance().DatabaseName, versionMajor, versionMinor, schemaBuilder, schemaBuilderObjectClass);

                        spsTransaction.Consistent = true;
                    }
                    catch
                    {
                        spsTransaction.Consistent = false;
                    }
                }
            }
        }

        internal static void UpdateTo15_14(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
        }

        /// <summary>
        /// Sets the attribute class display expression to the owning class name, a dot, and the
        /// attribute name.
        /// </summary>
        internal static void UpdateTo17_16(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // Die Klasse SchemaAttribute nutzt jetzt Columns der anderen Tabellen zum anzeigen.
            var idClass = schemaBuilder.Classes.FromName("BasicSchemaAttributeClass");
            // For example, an attribute Name on class Customer is shown as Customer.Name.
            idClass.SPSMetaInfo.AddInternal("DisplayExpression", "BelongsToSchemaObjectClass.Name + '.' + Name");
            SchemaBuilderPublicSchemaClass.SetMetaInfoToSchemaClass(idClass, idClass.InternalObject);
        }

        /// <summary>
        /// Adds a nullable DisableHistory flag with default 0 and the fixed DisableHistoryID to the
        /// object class table. UpdateTo168_167 later sets it to true for selected classes.
        /// </summary>
        internal static void UpdateTo114_113(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            SPSAttribute disableHistoryColumn =
                new SPSAttribute(ObjectClass.DisableHistoryID, "DisableHistory", AttributeAllowNull.AllowNull,
                                 AttributeType.BoolType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false)
                { DefaultValue = 0 };
            schemaBuilderObjectClass.AddSPSAttributeToClass(disableHistoryColumn, schemaManager.GetClass("BasicSchemaObjectClass"));
        }

        /// <summary>
        /// Picks a free index name in this order: the base name, then base0, base1, and so on.
        /// </summary>
        internal static void UpdateTo113_112(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            ObjectType historyType = schemaManager.ObjectTypes[HistoryBase.TypeGuid];
            var schemaBuilderDataIndex = new SchemaBuilderDataIndex(schemaBuilderObjectClass);
            ObjectClass historyClass = historyType.SchemaObjectClass;
            ObjectClass historyBaseClass = schemaManager.GetClass(HistoryBase.BaseClassGuid);

            string baseIndexName = "HistoryBaseClass_TypeID";
            string newIndexName = baseIndexName;
            int count = 0;
            // If HistoryBaseClass_TypeID and HistoryBaseClass_TypeID0 both exist, the loop tries
            // 0, then 1, and settles on HistoryBaseClass_TypeID1.
            while (schemaBuilder.Index.FromName(newIndexName) != null)
            {
                newIndexName = baseIndexName + count.ToString();
                count++;
            }

            var indexTypeID = new SPSIndex(SequentialGuid.NewSqlGuid(), newIndexName, AttributeIndexType.Index);
            var historyBaseSpsClass = schemaBuilder.Classes[historyBaseClass.ID];
            // Keyed on the TypeID attribute of the history base class, found by its GUID in the
            // cached class.
            indexTypeID.Attributes = new SPSAttribute[] { historyBaseSpsClass.AttributeCollection[HistoryBase.BaseClassAttributeTypeID] };
            schemaBuilderDataIndex.AddSPSIndex(indexTypeID, false);
            schemaBuilder.Index.AddOnlyToCollection(indexTypeID);
        }

        /// <summary>
        /// Adds two nullable int columns with fixed IDs: RelationCascade on the relation class and
        /// LanguageDependent on the attribute class.
        /// </summary>
        internal static void UpdateTo112_111(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            SPSAttribute relationCascadeColumn =
                new SPSAttribute(ObjectRelation.RelationCascadeID, "RelationCascade", AttributeAllowNull.AllowNull,
                                 AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            schemaBuilderObjectClass.AddSPSAttributeToClass(relationCascadeColumn,
                                                            schemaManager.GetClass("BasicSchemaObjectRelation"));

            SPSAttribute attribLanguageDependentColumn =
                new SPSAttribute(ObjectAttribute.LanguageDependentAttributeID, "LanguageDependent",
                                 AttributeAllowNull.AllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            schemaBuilderObjectClass.AddSPSAttributeToClass(attribLanguageDependentColumn,
                                                            schemaManager.GetClass("BasicSchemaAttributeClass"));
        }

        /// <summary>
        /// Adds a NullOrOneToOne self relation on the object class between an OwnerClass role and a
        /// LanguageClass role, with a fixed ID. UpdateTo117_116 later writes a LanguageClass value
        /// into object class rows, but only where such a column exists.
        /// </summary>
        internal static void UpdateTo111_110(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            var schemaClassInfoClassRelation = new SPSRelation(ObjectClass.LanguageClassRelationID, "SchemaObjectClass_LanguageClass",
                "OwnerClass",
                schemaBuilder.Classes.FromName("BasicSchemaObjectClass"),
                "LanguageClass", schemaBuilder.Classes.FromName("BasicSchemaObjectClass"),
                ObjectRelationType.NullOrOneToOne);
            // Set after construction because this constructor call has no internal type argument.
            schemaClassInfoClassRelation.IsInternalType = InternalType.Internal;

            var schemaBuilderObjectRelation = new SchemaBuilderObjectRelation(schemaBuilderObjectClass);
            schemaBuilderObjectRelation.AddSPSRelation(schemaClassInfoClassRelation);
            schemaBuilder.Relations.AddOnlyToCollection(schemaClassInfoClassRelation);
        }

        /// <summary>
        /// Adds the not-null DBRelation int, default 0, to the relation class. It also adds a
        /// ZeroOrOneToMany self relation on the object class between ResultSetClasses and
        /// ReferenceClass, with a fixed ID.
        /// </summary>
        internal static void UpdateTo110_19(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            var dbRelation =
                new SPSAttribute(ObjectRelation.DBRelationID, "DBRelation", AttributeAllowNull.NotAllowNull,
                                 AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false) { DefaultValue = 0 };
            schemaBuilderObjectClass.AddSPSAttributeToClass(dbRelation, schemaManager.GetClass("BasicSchemaObjectRelation"));

            var schemaClassInfoClassRelation = new SPSRelation(ObjectClass.ReferenceClassRelationID, "SchemaObjectClass_ReferenceClass",
                "ResultSetClasses",
                schemaBuilder.Classes.FromName("BasicSchemaObjectClass"),
                "ReferenceClass", schemaBuilder.Classes.FromName("BasicSchemaObjectClass"),
                ObjectRelationType.ZeroOrOneToMany);
            // Set after construction, as in UpdateTo111_110, because this constructor call has no
            // internal type argument.
            schemaClassInfoClassRelation.IsInternalType = InternalType.Internal;

            var schemaBuilderObjectRelation = new SchemaBuilderObjectRelation(schemaBuilderObjectClass);
            schemaBuilderObjectRelation.AddSPSRelation(schemaClassInfoClassRelation);
            schemaBuilder.Relations.AddOnlyToCollection(schemaClassInfoClassRelation);
        }

        internal static void UpdateTo19_18(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
        }

        internal static void UpdateTo18_17(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
        }

        /// <summary>
        /// Creates the object group class and primary and secondary group relations for classes and
        /// types. It then widens Description to 500 and makes it language dependent on five
        /// classes.
        /// </summary>
        internal static void UpdateTo115_114(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            var schemaBuilderObjectRelation = new SchemaBuilderObjectRelation(schemaBuilderObjectClass);

            var schemaClassObjectGroup = new SPSClass(
                ObjectGroup.SchemaID, "SchemaObjectGroup",
                InternalType.Internal, ObjectClassType.BasicSchemaClass);
            var schemaClassObjectGroupName = new SPSAttribute(ObjectGroup.SchemaAttributeNameID,
                "Name",
                AttributeAllowNull.NotAllowNull, AttributeType.StringType, 200, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaClassObjectGroupDescription = new SPSAttribute(ObjectGroup.SchemaAttributeDescripionID,
                "Description",
                AttributeAllowNull.AllowNull, AttributeType.StringType, 400, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            schemaClassObjectGroup.AttributeCollection.AddOnlyToCollection(schemaClassObjectGroupName);
            schemaClassObjectGroup.AttributeCollection.AddOnlyToCollection(schemaClassObjectGroupDescription);
            // The group class is created and cached before the four relations that refer to it.
            schemaBuilderObjectClass.AddSPSClass(schemaClassObjectGroup, PrimaryKeyIndex.PrimaryKeyNotClustered, true);
            schemaBuilder.Classes.AddOnlyToCollection(schemaClassObjectGroup);

            SPSClass schemaObjectClass = schemaBuilder.Classes.FromName("BasicSchemaObjectClass");
            // Relation IDs come from SequentialGuid and differ between databases, unlike the group
            // class's fixed SchemaID.
            var schemaObjectClassRelationToGroup = new SPSRelation(
                SequentialGuid.NewSqlGuid(),
                "SchemaPrimaryClassGroup", "PrimaryClassMembers", schemaClassObjectGroup,
                "PrimaryGroup", schemaObjectClass, ObjectRelationType.ZeroOrOneToMany);
            schemaBuilderObjectRelation.AddSPSRelation(schemaObjectClassRelationToGroup);
            schemaBuilder.Relations.AddOnlyToCollection(schemaObjectClassRelationToGroup);

            var schemaObjectClassRelationToGroupSecond = new SPSRelation(
                SequentialGuid.NewSqlGuid(),
                "SchemaSecondaryClassGroup", "SecondaryClassMembers", schemaClassObjectGroup,
                "SecondaryGroups", schemaObjectClass, ObjectRelationType.ManyToMany);
            schemaBuilderObjectRelation.AddSPSRelation(schemaObjectClassRelationToGroupSecond);
            schemaBuilder.Relations.AddOnlyToCollection(schemaObjectClassRelationToGroupSecond);

            SPSClass schemaObjectTypeClass = schemaBuilder.Classes.FromName("BasicSchemaObjectType");
            var schemaObjectTypeRelationToGroup = new SPSRelation(
                SequentialGuid.NewSqlGuid(), "SchemaPrimaryTypeGroup", "PrimaryTypeMembers", schemaClassObjectGroup,
                "PrimaryGroup", schemaObjectTypeClass, ObjectRelationType.ZeroOrOneToMany);
            schemaBuilderObjectRelation.AddSPSRelation(schemaObjectTypeRelationToGroup);
            schemaBuilder.Relations.AddOnlyToCollection(schemaObjectTypeRelationToGroup);

            var schemaObjectTypeRelationToGroupSecond = new SPSRelation(
                SequentialGuid.NewSqlGuid(),
                "SchemaSecondaryTypeGroup", "SecondaryTypeMembers", schemaClassObjectGroup,
                "SecondaryGroups", schemaObjectTypeClass, ObjectRelationType.ManyToMany);
            schemaBuilderObjectRelation.AddSPSRelation(schemaObjectTypeRelationToGroupSecond);
            schemaBuilder.Relations.AddOnlyToCollection(schemaObjectTypeRelationToGroupSecond);


            // Upsize Description Column
            var classes = new[] { "BasicSchemaObjectClass", "BasicSchemaObjectType", "BasicSchemaAttributeClass", 
                        "BasicSchemaObjectRelation" , "SchemaObjectGroup"};

            // SchemaObjectGroup, created above with Description at 400, is in the list and is
            // widened to 500 like the others.
            foreach (var className in classes)
            {
                var attributeClass = schemaBuilder.Classes.FromName(className);
                var decscription = attributeClass.AttributeCollection.FromName("Description");
                // Resize runs before SetLanguageDependency for each class.
                schemaBuilderObjectClass.ResizeSPSAttribute(decscription, 500);
                schemaBuilderObjectClass.SetLanguageDependencySPSAttribute(decscription);
            }
        }

        /// <summary>
        /// Relates object groups to meta info and to culture info, both with fixed IDs. The culture
        /// info class itself is removed at minor 22.
        /// </summary>
        internal static void UpdateTo116_115(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // All three classes are looked up by GUID key in the builder cache.
            SPSClass classClassInfoMetaInfo = schemaBuilder.Classes[SchemaMetaInfo.SchemaID];
            SPSClass classSchemaCultureInfo = schemaBuilder.Classes[SchemaCultureInfo.SchemaID];
            SPSClass classObjectGroupInfo = schemaBuilder.Classes[ObjectGroup.SchemaID];

            var relationObjectGroup2MetaInfo =
                new SPSRelation(ObjectGroup.SchemaGroup2MetaRelationID, "SchemaRelation-ObjectGroup2MetaInfo",
                "MetaInfo", classObjectGroupInfo, "BelongsToGroup", classClassInfoMetaInfo,
                ObjectRelationType.ZeroOrOneToMany, InternalType.BasicInternal);

            var relationObjectGroup2CultureInfo =
                new SPSRelation(ObjectGroup.SchemaGroup2CultureRelationID,
                "SchemaRelation-ObjectGroup2CultureInfo", "CultureInfo", classObjectGroupInfo,
                "BelongsToGroup", classSchemaCultureInfo,
                ObjectRelationType.ZeroOrOneToMany, InternalType.BasicInternal);

            var schemaBuilderObjectRelation = new SchemaBuilderObjectRelation(schemaBuilderObjectClass);

            schemaBuilderObjectRelation.AddSPSRelation(relationObjectGroup2MetaInfo);
            schemaBuilder.Relations.AddOnlyToCollection(relationObjectGroup2MetaInfo);
            schemaBuilderObjectRelation.AddSPSRelation(relationObjectGroup2CultureInfo);
            schemaBuilder.Relations.AddOnlyToCollection(relationObjectGroup2CultureInfo);

        }

        /// <summary>
        /// Sets LanguageClass only on the cached DataRow. No save in this method writes it, so it
        /// relies on later saving of the schema data set.
        /// </summary>
        internal static void UpdateTo117_116(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            foreach (var schemaClassInfo in new[] { "BasicSchemaObjectClass", "BasicSchemaObjectType", "BasicSchemaAttributeClass",
                        "BasicSchemaObjectRelation", "SchemaObjectGroup" })
            {
                // Each class needs a partner named with the -CI suffix; for example,
                // BasicSchemaObjectType pairs with BasicSchemaObjectType-CI. Both lookups go
                // through the manager.
                Guid classInfoTableClassId = schemaManager.GetClass(schemaClassInfo).ID;
                Guid classInfoTableClassLanguageId = schemaManager.GetClass(schemaClassInfo + "-CI").ID;
                // A missing row or a missing LanguageClass column is skipped silently.
                DataRow row = schemaManager.SchemaDataSet.Tables["BasicSchemaObjectClass"].Rows.Find(classInfoTableClassId);
                if (row != null && row.Table.Columns.Contains("LanguageClass")) row["LanguageClass"] = classInfoTableClassLanguageId;
            }
        }

        /// <summary>
        /// The version class must still have TimeStamp here. FromName returning null would fail the
        /// step.
        /// </summary>
        internal static void UpdateTo118_117(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // Timestamp von Version entfernen
            SPSClass classVersion = schemaBuilder.Classes[SchemaManager.VersionClassGuid];
            // The attribute is removed from the database first and then from the cached collection
            // by its ID.
            SPSAttribute timestampAttribute = classVersion.AttributeCollection.FromName("TimeStamp");
            schemaBuilderObjectClass.RemoveSPSAttribute(timestampAttribute, classVersion);
            classVersion.AttributeCollection.RemoveOnlyFromCollection(timestampAttribute.ID);
        }

        /// <summary>
        /// Creates SchemaDataTableRule with four not-null columns: Name and DbName up to 128
        /// characters, and the RuleType and SchemaRuleType ints. It then relates the class to data
        /// tables. UpdateTo175_174 queries RuleType, DbName and BelongsToDataTable from this table.
        /// </summary>
        internal static void UpdateTo119_118(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            var schemaDataTableRuleClass = new SPSClass(SchemaDataTableRule.ClassGuid, "SchemaDataTableRule",
                                             InternalType.Internal, ObjectClassType.BasicSchemaClass);

            var attributeNameColumn = new SPSAttribute(SchemaDataTableRule.AttributeNameGuid, "Name",
                                                        AttributeAllowNull.NotAllowNull, AttributeType.StringType, 128, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var attributeDbNameColumn = new SPSAttribute(SchemaDataTableRule.AttributeDbNameGuid, "DbName",
                                                        AttributeAllowNull.NotAllowNull, AttributeType.StringType, 128, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var attributeSchemaRuleTypeColumn = new SPSAttribute(SchemaDataTableRule.AttributeRuleTypeGuid, "RuleType",
                                                        AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var attributeSchemaRuleType2Column = new SPSAttribute(SchemaDataTableRule.AttributeSchemaRuleTypeGuid, "SchemaRuleType",
                                                        AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);

            schemaDataTableRuleClass.AttributeCollection.AddOnlyToCollection(attributeNameColumn);
            schemaDataTableRuleClass.AttributeCollection.AddOnlyToCollection(attributeDbNameColumn);
            schemaDataTableRuleClass.AttributeCollection.AddOnlyToCollection(attributeSchemaRuleTypeColumn);
            schemaDataTableRuleClass.AttributeCollection.AddOnlyToCollection(attributeSchemaRuleType2Column);

            schemaBuilderObjectClass.AddSPSClass(schemaDataTableRuleClass, PrimaryKeyIndex.PrimaryKeyClustered, true);
            schemaBuilder.Classes.AddOnlyToCollection(schemaDataTableRuleClass);

            var schemaClassInfoClass = schemaBuilder.Classes.FromName("BasicSchemaDataTable");
            var relationDataTable2DataTableRule = new SPSRelation(
                SchemaDataTableRule.RelationToDataTableGuid,
                "SchemaDataTable2DataTableRule",
                "DataTableRules",
                schemaClassInfoClass,
                "BelongsToDataTable",
                schemaDataTableRuleClass,
                ObjectRelationType.ZeroOrOneToMany,
                InternalType.Internal);

            var schemaBuilderObjectRelation = new SchemaBuilderObjectRelation(schemaBuilderObjectClass);
            schemaBuilderObjectRelation.AddSPSRelation(relationDataTable2DataTableRule);
            schemaBuilder.Relations.AddOnlyToCollection(relationDataTable2DataTableRule);
        }

        /// <summary>
        /// Adds DatabaseName, nullable and up to 128 characters, to the data connector class, and a
        /// nullable DisableHistory flag with default 0 to the attribute class. Here each attribute
        /// is cached before it is added to the database.
        /// </summary>
        internal static void UpdateTo120_119(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            var basicSchemaDataConnectorClass = schemaBuilder.Classes.FromName("BasicSchemaDataConnector");
            var attributeDatabaseNameColumn = new SPSAttribute(SchemaDataConnector.AttributeDatabaseNameID, "DatabaseName",
                                                        AttributeAllowNull.AllowNull, AttributeType.StringType, 128, AttributeProxyRole.ForProxy, InternalType.Internal, false);

            basicSchemaDataConnectorClass.AttributeCollection.AddOnlyToCollection(attributeDatabaseNameColumn);
            schemaBuilderObjectClass.AddSPSAttributeToClass(attributeDatabaseNameColumn,
                                                            basicSchemaDataConnectorClass.SchemaObjectClass);

            var basicSchemaAttributeClass = schemaBuilder.Classes.FromName("BasicSchemaAttributeClass");
            var attributeDisableHistoryColumn = new SPSAttribute(ObjectAttribute.DisableHistoryAttributeID, "DisableHistory",
                                                        AttributeAllowNull.AllowNull, AttributeType.BoolType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            attributeDisableHistoryColumn.DefaultValue = 0;
            basicSchemaAttributeClass.AttributeCollection.AddOnlyToCollection(attributeDisableHistoryColumn);
            schemaBuilderObjectClass.AddSPSAttributeToClass(attributeDisableHistoryColumn,
                                                            basicSchemaAttributeClass.SchemaObjectClass);
        }

        /// <summary>
        /// Drops and recreates sps_GuidListHelper. The input must be braced GUIDs concatenated with
        /// no separator.
        /// </summary>
        internal static void UpdateTo143_142(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // The existence check covers scalar, inline and table-valued function kinds, so the
            // drop runs whatever kind of function holds that name.
            var sql = @"
if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[sps_GuidListHelper]') and xtype in (N'FN', N'IF', N'TF'))
drop function [dbo].[sps_GuidListHelper]";

            // Both statements run on the default data connector, as two separate calls.
            schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(schemaManager.DefaultDataConnector, sql);

            // Each braced GUID is 38 characters. The first substring takes 39 characters, which
            // the nvarchar(38) variable cuts to characters 1 to 38. The next one reads 39 to 76,
            // then 77 onward, and so on. The loop ends at an empty snippet or one that does not
            // start with a brace.
            var sqlFromate = @"
CREATE FUNCTION [dbo].[sps_GuidListHelper]
	(
	@guidlist nvarchar(max)
	)
RETURNS @table_variable TABLE (ID uniqueidentifier)
AS
	BEGIN
		DECLARE @i int
		DECLARE @snippet nvarchar(38)
		set @snippet = substring(@guidlist, 1, 39)
		set @i = 39
		while (@snippet <> '' AND LEFT(@snippet,1) = N'{')
		begin
			INSERT INTO @table_variable (ID) values (@snippet)
			set @snippet = substring(@guidlist, @i, 39)
			set @i = @i +38
		end
	RETURN
	END
";
            schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(schemaManager.DefaultDataConnector, sqlFromate);
        }

        /// <summary>
        /// Adds DisplayName to five classes, then moves values from the culture info class into
        /// each language class. The culture info class is removed at the end.
        /// </summary>
        internal static void UpdateTo122_121(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            var schemaObjects = new[] { "BasicSchemaObjectClass", "BasicSchemaAttributeClass",
                        "BasicSchemaObjectRelation", "BasicSchemaObjectType", "SchemaObjectGroup" };
            // A parallel array: index i pairs each class with its DisplayName attribute ID, so
            // both lists must keep the same order.
            var displayNameAttributes = new[] { ObjectClass.DiplayNameID, ObjectAttribute.DisplayNameID,
                ObjectRelation.DisplayNameID, ObjectType.DisplayNameID, ObjectGroup.DiplayNameID  };

            for (int i = 0; i < schemaObjects.Length; i++)
            {
                var currentClass = schemaManager.GetClass(schemaObjects[i]);

                var displayNameColumn = new SPSAttribute(displayNameAttributes[i], "DisplayName", AttributeAllowNull.AllowNull,
                    AttributeType.StringType, 200, AttributeProxyRole.ForProxy, InternalType.BasicInternal, false);
                // DisplayName is marked as supporting language dependency before it is added.
                displayNameColumn.LanguageDependent = LanguageDependent.Supported;
                schemaBuilderObjectClass.AddSPSAttributeToClass(displayNameColumn, currentClass);

                // Migrate this attribute from language class to language content because name changed
                string attributeName = null;
                // attributeName stays null if no related attribute belongs to the culture info
                // class. The query texts below then begin with an empty name.
                foreach (var attribute in currentClass.RelatedAttributesTable)
                {
                    // The first related attribute owned by the culture info class gives the owner
                    // column name used in the queries below.
                    if (attribute.BelongsToSchemaObjectClass.ID == SchemaCultureInfo.SchemaID)
                    {
                        attributeName = attribute.Name;
                        break;
                    }
                }

                // Saved before the queries so the new DisplayName column exists when they run.
                schemaBuilderObjectClass.SaveChanges(false);

                // Order matters. First update existing language rows, then delete the culture
                // values just used, then insert the rest, then delete the leftovers, and last
                // remove rows where both texts are empty.
                var updateCommand = new UpdateQueryCommand(
                                currentClass.LanguageClassID, "DisplayName", "Owner.=CultureInfo.=Value AS DispName",
                                "Owner.=CultureInfo.=LCID=LCID",
                                UpdateQueryCommand.UniqueError.NotCheck, schemaManager);
                // Each command is handed the step's transaction before Execute, so all five run
                // inside the same transaction.
                updateCommand.SPSTransaction = schemaBuilderObjectClass.CommandBuilder.SPSTransaction;
                updateCommand.Execute();

                var deleteUsedValuesCommand = new DeleteQueryCommand(SchemaCultureInfo.SchemaID,
                                        attributeName + ".=CIValues.=LCID=LCID", schemaManager);
                deleteUsedValuesCommand.SPSTransaction = schemaBuilderObjectClass.CommandBuilder.SPSTransaction;
                deleteUsedValuesCommand.Execute();

                var insertCommand = new InsertQueryCommand(currentClass.LanguageClassID, "DisplayName, LCID, Owner",
                                       true, SchemaCultureInfo.SchemaID, "Value, LCID, " + attributeName, attributeName + " IS NOT NULL", schemaManager);
                insertCommand.SPSTransaction = schemaBuilderObjectClass.CommandBuilder.SPSTransaction;
                insertCommand.Execute();

                var deleteLeftoversCommand = new DeleteQueryCommand(SchemaCultureInfo.SchemaID,
                                        attributeName + " IS NOT NULL", schemaManager);
                deleteLeftoversCommand.SPSTransaction = schemaBuilderObjectClass.CommandBuilder.SPSTransaction;
                deleteLeftoversCommand.Execute();

                // Deletes language rows where DisplayName and Description are each null or empty.
                // The four lines cover the four combinations.
                var deleteEmptyRowsCommand = new DeleteQueryCommand(currentClass.LanguageClassID,
@"(displayname is null and description is null) or
 (displayname is null and description='') or
 (displayname ='' and description is null) or
 (displayname ='' and description='')
", schemaManager);
                deleteEmptyRowsCommand.SPSTransaction = schemaBuilderObjectClass.CommandBuilder.SPSTransaction;
                deleteEmptyRowsCommand.Execute();
            }

            // Remove trigger on this class because otherwise following compile script will raise an unneccessary warning
            var objectClass = schemaManager.GetClass(SchemaCultureInfo.SchemaID);
            foreach (var attribute in objectClass.AttributeTable)
            {
                // Relations to the class lose their type relation before it is removed.
                if (attribute.ImplementedRelation != null)
                {
                    attribute.ImplementedRelation.TypeRelation = TypeRelation.NoTypeRelation;
                }
            }

            // A new SPSClass is built from the manager's class for the removal, instead of the
            // cached builder instance.
            schemaBuilderObjectClass.RemoveSPSClass(new SPSClass(objectClass, schemaBuilder, schemaManager));
        }

        /// <summary>
        /// Uses separate transactions. It fixes CountExpression in the history database, widens
        /// text and blob columns, and reenables history for text attributes. It then adds the
        /// parent-child relation and records 1.45 in the last transaction.
        /// </summary>
        private static void UpdateTo145_144(SchemaBuilder schemaBuilder, SchemaManager schemaManager)
        {
            if (schemaManager.GetHistoryConnector() != null)
            {
                // dbName is the history database and currentDbName the engine's database. They
                // fill {0} and {1} in the script.
                var dbName = schemaManager.GetHistoryConnector().DatabaseName;
                var currentDbName = SPSDataEngine.Instance().DatabaseName;

                // The history column is dropped only when its type differs from max and the main
                // database already uses max. Its default constraint is looked up by name and
                // dropped before the mirror column.
                var dbLicenseCountExpressionSql = String.Format(@"
USE [{0}]

IF (EXISTS(SELECT * FROM [{0}].sys.tables at
	LEFT JOIN [{0}].sys.columns ac ON at.object_id=ac.object_id
	WHERE at.name='LCMLicenseModelClassBase' AND ac.name='CountExpression' AND ac.max_length <> -1)
	AND EXISTS(SELECT * FROM [{1}].sys.tables pt
	LEFT JOIN [{1}].sys.columns pc ON pt.object_id=pc.object_id
	WHERE pt.name='LCMLicenseModelClassBase' AND pc.name='CountExpression' AND pc.max_length = -1))
BEGIN
	ALTER TABLE [{0}].dbo.LCMLicenseModelClassBase DROP COLUMN [CountExpression]

	DECLARE @constraintName sysname

	SELECT @constraintName=[name] FROM sysobjects so 
		JOIN sysconstraints sc ON so.id = sc.constid
		WHERE object_name(so.parent_obj) = 'LCMLicenseModelClassBase' AND so.xtype = 'D'
		AND sc.colid = (SELECT colid FROM syscolumns
		WHERE id = object_id('dbo.LCMLicenseModelClassBase') AND name = 'Mirror-SetNullCountExpression')

	EXEC (N'ALTER TABLE [{0}].dbo.[LCMLicenseModelClassBase] DROP CONSTRAINT [' + @constraintName+ ']')

	ALTER TABLE [{0}].dbo.[LCMLicenseModelClassBase] DROP COLUMN [Mirror-SetNullCountExpression]
	
END
", dbName, currentDbName);
                // The command is created from GetConnection(null). No SPSTransaction is set on it
                // here.
                using (var command = SPSDataEngine.Instance().GetConnection(null).CreateCommand())
                {
                    command.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
                    command.CommandType = System.Data.CommandType.Text;
                    command.CommandText = dbLicenseCountExpressionSql;

                    DirectDbCommand.ExecuteNonQuery(command);
                }
            }

            // Works column by column, each in its own named transaction. ValueType 8 becomes
            // NVARCHAR(MAX) and the other selected type VARBINARY(MAX), and the new DataValueType
            // is recorded. A full-text index on the column is dropped first and added back with
            // the same language afterward. A failing column is rolled back, reported as a result
            // row, and the cursor moves on.
            var varcharmaxToNvarcharmaxSql = @"

SET NOCOUNT ON

DECLARE @ClassTableName sysname
DECLARE @attributeName sysname
DECLARE @attributeType int
DECLARE @sdaId uniqueidentifier

-- Check all attributes of datetime
DECLARE curAttributeBlob CURSOR STATIC
FOR
SELECT sda.Name, sdt.Name, soa.valuetype, sda.id
FROM [dbo].[SchemaObjectAttribute] soa
INNER JOIN [dbo].[SchemaDataAttribute] sda ON soa.ID = sda.BelongsToSchemaObjectAttribute
INNER JOIN [dbo].[SchemaDataTable] sdt ON sdt.[ID] = sda.StoredInSchemaDataTable
WHERE soa.[ValueType] in (8,6) AND soa.istimestamp <> 0
ORDER BY sdt.Name


OPEN curAttributeBlob 
IF @@cursor_rows > 0
BEGIN

 FETCH NEXT FROM curAttributeBlob INTO @attributeName,@ClassTableName,@attributeType, @sdaId

 WHILE @@fetch_status = 0
 BEGIN
 DECLARE @enableFullText int
 set @enableFullText = 0
 declare @languageLCID int
  if(exists(select * from sys.fulltext_indexes
	inner join sys.objects on  sys.fulltext_indexes.object_id = sys.objects.object_id
	inner join sys.fulltext_index_columns on  sys.fulltext_index_columns.object_id = sys.objects.object_id
	inner join sys.columns on sys.columns.object_id = sys.objects.object_id and sys.columns.column_id =  sys.fulltext_index_columns.column_id
	where sys.objects.name = @ClassTableName
		 and  sys.columns.name = @attributeName))
	begin			
	
		select @languageLCID = language_id from sys.fulltext_index_columns
		inner join sys.objects on sys.objects.object_id = sys.fulltext_index_columns.object_id
		inner join sys.columns on sys.columns.column_id = sys.fulltext_index_columns.column_id 
		and sys.columns.object_id = sys.fulltext_index_columns.object_id
		where sys.objects.name = @ClassTableName
			and sys.columns.name = @attributeName
			
		print('drop FULLTEXT INDEX for column ' + @attributeName + ' table ' + @ClassTableName + ' LCID ' + cast(@languageLCID as nvarchar))
		EXEC sp_fulltext_column 
			@tabname =  @ClassTableName , 
			@colname =  @attributeName, 
			@action =  'drop' 
		set @enableFullText = 1
	end
	
DECLARE @haveError int
set @haveError = 0
begin tran tableUpdate
begin try
  IF (@attributeType = 8)
  BEGIN
   EXEC (' ALTER TABLE [dbo].[' + @ClassTableName + '] ALTER COLUMN [' +
	 @attributeName + '] NVARCHAR(MAX)')
   EXEC ('UPDATE [dbo].[SchemaDataAttribute] SET DataValueType = ''NVARCHAR(MAX)'' WHERE ID = ''' +
	@sdaId + '''')
  END
  ELSE
  BEGIN
   EXEC (' ALTER TABLE [dbo].[' + @ClassTableName + '] ALTER COLUMN [' +
	 @attributeName + '] VARBINARY(MAX)')
   EXEC ('UPDATE [dbo].[SchemaDataAttribute] SET DataValueType = ''VARBINARY(MAX)'' WHERE ID = ''' +
	@sdaId + '''')
  END
end try
BEGIN CATCH
	SELECT  ERROR_NUMBER() AS ErrorNumber, ERROR_MESSAGE() AS ErrorMessage;
	set @haveError = 1
	rollback tran tableUpdate
end CATCH
if(@haveError = 0)
begin		
	commit tran tableUpdate
end
  if(@enableFullText = 1)
	begin
		 print('add FULLTEXT INDEX for column ' + @attributeName + ' table ' + @ClassTableName + ' LCID ' + cast(@languageLCID as nvarchar))
		 EXEC sp_fulltext_column 
			@tabname =  @ClassTableName , 
			@colname =  @attributeName, 
			@action =  'add',
			@language = @languageLCID
	end 
  FETCH NEXT FROM curAttributeBlob INTO @attributeName, @ClassTableName, @attributeType, @sdaId
 END
END

CLOSE curAttributeBlob 
DEALLOCATE curAttributeBlob 

SET NOCOUNT OFF
";

            // The conversion script runs through a DirectDbCommand connection with the
            // installation timeout.
            using (var command = DirectDbCommand.ConnectionCreator().CreateCommand())
            {
                command.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
                command.CommandType = System.Data.CommandType.Text;
                command.CommandText = varcharmaxToNvarcharmaxSql;

                DirectDbCommand.ExecuteNonQuery(command);
            }

            // Disable history of all hendle (in CI) to speed up migration
            if (schemaManager.GetHistoryConnector() != null)
            {
                // History is turned off for this class before the per-class loop.
                var importClass = schemaBuilder.Classes.FromName("SPSActivityClassUnitOfWork");
                if (importClass != null)
                {
                    using (var spsTransaction = new SPSTransaction(System.Data.IsolationLevel.Serializable))
                    {
                        spsTransaction.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
                        spsTransaction.IgnoreHistoryContext = true;
                        using (var schemaBuilderObjectClass = new SchemaBuilderObjectClass(schemaManager, spsTransaction, schemaBuilder))
                        {
                            // History is disabled through the builder and flagged on the cached
                            // class, then saved with SaveChanges(true).
                            schemaBuilderObjectClass.DisableHistoryForClass(importClass);
                            importClass.InternalDisableHistory = true;
                            schemaBuilderObjectClass.SaveChanges(true);
                        }
                        spsTransaction.Consistent = true;
                    }
                }

                foreach (SPSClass builderClass in schemaBuilder.Classes)
                {
                    // Classes with history disabled are skipped. Each remaining class is saved in
                    // its own transaction.
                    if (builderClass.DisableHistory)
                    {
                        continue;
                    }
                    using (var spsTransaction = new SPSTransaction(System.Data.IsolationLevel.Serializable))
                    {
                        spsTransaction.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
                        spsTransaction.IgnoreHistoryContext = true;
                        using (
                            var schemaBuilderObjectClass =
                                new SchemaBuilderObjectClass(schemaManager, spsTransaction, schemaBuilder))
                        {
                            foreach (SPSAttribute builderAttribute in builderClass.AttributeCollection)
                            {
                                // Only text attributes whose history is not disabled are touched.
                                // Each one is written back with DisableHistory false and gets
                                // history enabled.
                                if (builderAttribute.AttributeValueType == AttributeType.TextType &&
                                    builderAttribute.DisableHistory == false)
                                {
                                    var schemaAttributeChange = builderAttribute.SchemaObjectAttribute;
                                    schemaAttributeChange.DisableHistory = false;
                                    schemaAttributeChange.UpdateSelf(schemaManager.WriteContext);
                                    schemaBuilderObjectClass.SchemaBuilderHistory.EnableHistoryForAttribute(schemaAttributeChange);
                                }
                            }
                            schemaBuilderObjectClass.SaveChanges(true);
                        }
                        spsTransaction.Consistent = true;
                    }
                }

                using (var spsTransaction = new SPSTransaction(System.Data.IsolationLevel.Serializable))
                {
                    spsTransaction.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
                    spsTransaction.IgnoreHistoryContext = true;
                    using (var schemaBuilderObjectClass = new SchemaBuilderObjectClass(schemaManager, spsTransaction, schemaBuilder))
                    {
                        // The transaction procedures are recreated after every class has been
                        // processed.
                        schemaBuilderObjectClass.SchemaBuilderHistory.CreateTransactionProcedures();
                        spsTransaction.Consistent = true;
                    }
                }
            }

            // Add relation to structure / Update version date
            using (var spsTransaction = new SPSTransaction(System.Data.IsolationLevel.Serializable))
            {
                spsTransaction.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
                spsTransaction.IgnoreHistoryContext = true;
                using (var schemaBuilderObjectClass = new SchemaBuilderObjectClass(schemaManager, spsTransaction, schemaBuilder))
                {
                    // BasicSchemaObjectTreeStructure was created at minor 24, so it exists by the
                    // time this runs.
                    var schemaClassInfoClass = schemaBuilder.Classes.FromName("BasicSchemaObjectClass");
                    var treeStructureClass = schemaBuilder.Classes.FromName("BasicSchemaObjectTreeStructure");

                    var relationObjectClassToStructure = new SPSRelation(
                        ObjectTreeStructure.ParentChildClassRelationId, "SchemaRelation-BasicSchemaObjectTreeStructure-ParentChildClass",
                        "UsedAsParentChildClass", schemaClassInfoClass, "ParentChildClass", treeStructureClass,
                        ObjectRelationType.ZeroOrOneToMany, InternalType.Internal);
                    var schemaBuilderObjectRelation = new SchemaBuilderObjectRelation(schemaBuilderObjectClass);

                    // The new relation is saved but not added to schemaBuilder.Relations here.
                    schemaBuilderObjectRelation.AddSPSRelation(relationObjectClassToStructure);
                    schemaBuilderObjectClass.SaveChanges(true);

                    // The version is written in the same transaction as the relation, so 1.45 is
                    // stored only if the relation is added.
                    UpdateSchemaVersion(SPSDataEngine.Instance().DatabaseName, 1, 45, schemaBuilder, schemaBuilderObjectClass);
                }
                spsTransaction.Consistent = true;
            }
        }

        /// <summary>
        /// Adds a parent-child structure only to tree structures that have none.
        /// </summary>
        private static void UpdateTo146_145(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            foreach (var schemaObjectTreeStructure in schemaManager.ObjectTreeStructures)
            {
                // ParentChildClass is the relation role added by UpdateTo145_144. A null value
                // means the structure has no parent-child part yet.
                if (schemaObjectTreeStructure.ParentChildClass == null)
                {
                    var schemaBuilderHierarchie = new Hierarchie.SchemaBuilderObjectTreeStructure(schemaBuilderObjectClass);
                    schemaBuilderHierarchie.AddParentChildStructure(schemaObjectTreeStructure);
                }
            }
        }

        /// <summary>
        /// Creates the import flag class without history.
        /// </summary>
        private static void UpdateTo147_146(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // A fixed class ID, with DisableHistory set before the class is created.
            var importFlagClass = new SPSClass(ImportFlagManager.ClassId, "SchemaStagingImportFlag", InternalType.Internal, ObjectClassType.BasicSchemaClass);
            importFlagClass.DisableHistory = true;

            // All four columns allow null and are built with true as the final constructor
            // argument.
            importFlagClass.AttributeCollection.AddOnlyToCollection(new SPSAttribute(ImportFlagManager.TypeIdColumnId, "TypeId",
                AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true));
            importFlagClass.AttributeCollection.AddOnlyToCollection(new SPSAttribute(ImportFlagManager.ClassIdColumnId, "ClassId",
                AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true));
            importFlagClass.AttributeCollection.AddOnlyToCollection(new SPSAttribute(ImportFlagManager.AttributeIdColumnId, "AttributeId",
                AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true));
            importFlagClass.AttributeCollection.AddOnlyToCollection(new SPSAttribute(ImportFlagManager.FlagColumnId, "Flag",
                AttributeAllowNull.AllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true));

            schemaBuilderObjectClass.AddSPSClass(importFlagClass, PrimaryKeyIndex.PrimaryKeyClustered, true);
            schemaBuilder.Classes.AddOnlyToCollection(importFlagClass);

            // Saved inside the step, before Update's own SaveChanges.
            schemaBuilderObjectClass.SaveChanges();
        }

        /// <summary>
        /// Adds OnDemandLoad. On pickup classes, an existing Hidden column is renamed to Ud_Hidden,
        /// or to Ud_Hidden0, Ud_Hidden1 and so on if that name is taken. A new Boolean Hidden is
        /// then added. Autonumber indexes are also rebuilt.
        /// </summary>
        private static void UpdateTo148_147(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            var objectTypeToClassClass = schemaBuilder.Classes.FromName("BasicSchemaObjectTypeToClass");

            var onDemandLoadAttribute = new SPSAttribute(ObjectTypeToClass.OnDemandLoadId, "OnDemandLoad",
                    AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0,
                    AttributeProxyRole.ForProxy, InternalType.Internal, false)
            { DefaultValue = 0 };

            schemaBuilderObjectClass.AddSPSAttributeToClass(onDemandLoadAttribute, objectTypeToClassClass.SchemaObjectClass);
            objectTypeToClassClass.AttributeCollection.AddOnlyToCollection(onDemandLoadAttribute);


            // Add hidden column for picup classes to make this classes selectable
            foreach (SPSClass objectClass in schemaBuilder.Classes)
            {
                // Only pickup value classes are changed by this loop.
                if (objectClass.ClassType != ObjectClassType.PickupValueClass)
                {
                    continue;
                }

                if (objectClass.AttributeCollection.Contains("Hidden"))
                {
                    string newColumnName = "Ud_Hidden";
                    int i = 0;
                    while (objectClass.AttributeCollection.Contains(newColumnName))
                    {
                        newColumnName = "Ud_Hidden" + i;
                        i++;
                    }

                    var hiddenAttribute = objectClass.AttributeCollection.FromName("Hidden");

                    // The database column and the cached attribute are renamed together, so the
                    // new Hidden below does not clash by name.
                    schemaBuilderObjectClass.RenameSPSAttribute(hiddenAttribute, newColumnName);
                    hiddenAttribute.Name = newColumnName;
                }

                // The new Hidden is a not-null Boolean with default 0, so every existing pickup
                // value starts out not hidden. It gets a new sequential GUID.
                var newHiddenAttribute = new SPSAttribute(SequentialGuid.NewSqlGuid(), "Hidden",
                    AttributeAllowNull.NotAllowNull, AttributeType.BoolType, 0,
                    AttributeProxyRole.ForProxy, InternalType.Internal, false)
                { DefaultValue = 0 };

                schemaBuilderObjectClass.AddSPSAttributeToClass(newHiddenAttribute, objectClass.SchemaObjectClass);
                objectClass.AttributeCollection.AddOnlyToCollection(newHiddenAttribute);
            }

            // Build indexed view for object types with autonumber
            foreach (SPSType schemaObjectType in schemaBuilder.Types)
            {
                // Types without an autonumber attribute are skipped.
                if (schemaObjectType.AutoNumberAttribute == null)
                {
                    continue;
                }
                // Gets the attribute's schema object, not the SPSAttribute itself.
                schemaBuilderObjectClass.SchemaBuilderObjectType.SetAutoNumberAttributeIndex(schemaObjectType,
                        schemaObjectType.AutoNumberAttribute.SchemaObjectAttribute);
            }

            schemaBuilderObjectClass.SaveChanges();
        }



        /// <summary>
        /// Adds ProtectionLevel, meta info columns, display name flags, and the data protection
        /// loader class with two indexes. It then sets the values for these columns in SQL and
        /// recreates history triggers.
        /// </summary>
        private static void UpdateTo150_149(SchemaBuilder schemaBuilder, SchemaManager schemaManager, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            if (schemaManager.IsSecurityInitialized)
            {
                schemaManager.SecurityManager.ReadSecuritySchema(schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
                var securitySchema = new SecuritySchemaBuilder(schemaManager,
                    schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
                securitySchema.CreateSecurityViews(schemaBuilderObjectClass);
                securitySchema.SaveSecuritySchema();
            }

            // Five classes get a not-null int ProtectionLevel with default 0. The UPDATE after the
            // save sets the values for schema rows.
            var classesNeedProtectionLevel = new[] { ("BasicSchemaObjectClass", ObjectClass.ProtectionLevelID), ("BasicSchemaAttributeClass", ObjectAttribute.ProtectionLevelID),
                        ("BasicSchemaObjectRelation", ObjectRelation.ProtectionLevelID), ("BasicSchemaObjectType", ObjectType.ProtectionLevelID), ("BasicSchemaObjectTypeToClass", ObjectTypeToClass.ProtectionLevelID) };
            foreach (var (className, protectionLevelId) in classesNeedProtectionLevel)
            {
                var schemaClassInfoClass = schemaBuilder.Classes.FromName(className);

                var protectionLevelAttribute = new SPSAttribute(protectionLevelId, "ProtectionLevel", AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false) { DefaultValue = 0 };

                schemaBuilderObjectClass.AddSPSAttributeToClass(protectionLevelAttribute, schemaClassInfoClass.SchemaObjectClass);
                schemaClassInfoClass.AttributeCollection.AddOnlyToCollection(protectionLevelAttribute);

            }


            // The meta info class gets CustomValue, up to 1024 characters, and Deleted, not null
            // with default 0.
            var schemaMetaInfoClass = schemaBuilder.Classes.FromName("Schema-MetaInfo");

            var schemaMetaInfoCustomValue =
                new SPSAttribute(SchemaMetaInfo.CustomValueColumnId, "CustomValue", AttributeAllowNull.AllowNull,
                AttributeType.StringType, 1024, AttributeProxyRole.ForProxy, InternalType.Internal, false);
            var schemaMetaInfoDeleted =
                new SPSAttribute(SchemaMetaInfo.DeletedColumnId, "Deleted", AttributeAllowNull.NotAllowNull,
                AttributeType.BoolType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false) { DefaultValue = 0 };

            schemaBuilderObjectClass.AddSPSAttributeToClass(schemaMetaInfoCustomValue, schemaMetaInfoClass.SchemaObjectClass);
            schemaBuilderObjectClass.AddSPSAttributeToClass(schemaMetaInfoDeleted, schemaMetaInfoClass.SchemaObjectClass);
            schemaMetaInfoClass.AttributeCollection.AddOnlyToCollection(schemaMetaInfoCustomValue);
            schemaMetaInfoClass.AttributeCollection.AddOnlyToCollection(schemaMetaInfoDeleted);

            // Triples of class name, DisplayNameCustom ID and DeletedDisplayName ID for the four
            // core classes.
            var classesWithDisplayNameLanguageDependentAttribute = new[] { ("BasicSchemaObjectClass", ObjectClass.DiplayNameCustomId, ObjectClass.DiplayNameDeletedId),
                        ("BasicSchemaAttributeClass", ObjectAttribute.DisplayNameCustomId, ObjectAttribute.DisplayNameDeletedId),
                        ("BasicSchemaObjectRelation", ObjectRelation.DisplayNameCustomId, ObjectRelation.DisplayNameDeletedId), ("BasicSchemaObjectType", ObjectType.DisplayNameCustomId, ObjectType.DisplayNameDeletedId) };
            foreach (var (className, diplayNameCustomId, displayNameDeletedId) in classesWithDisplayNameLanguageDependentAttribute)
            {
                var schemaClassInfo = schemaBuilder.Classes.FromName(className);
                var displayNameCustomAttribute = new SPSAttribute(diplayNameCustomId, "DisplayNameCustom",
                    AttributeAllowNull.AllowNull, AttributeType.StringType, 200, AttributeProxyRole.ForProxy, InternalType.Internal, false)
                { LanguageDependent = LanguageDependent.Supported };
                var displayNameDeletedAttribute = new SPSAttribute(displayNameDeletedId, "DeletedDisplayName", AttributeAllowNull.NotAllowNull, AttributeType.BoolType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false)
                { DefaultValue = 0, DisableHistory = true };

                // The -CI language class is found through LanguageClassID.
                var schemaClassInfoCi = schemaBuilder.Classes[schemaClassInfo.LanguageClassID];
                // The column on the language class gets a random GUID, not a fixed ID.
                var displayNameDeletedColumn = new SPSAttribute(Guid.NewGuid(), "DeletedDisplayName", AttributeAllowNull.NotAllowNull, AttributeType.BoolType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false)
                { DefaultValue = 0, DisableHistory = true };

                schemaBuilderObjectClass.AddSPSAttributeToClass(displayNameCustomAttribute, schemaClassInfo.SchemaObjectClass);
                schemaBuilderObjectClass.AddSPSAttributeToClass(displayNameDeletedAttribute, schemaClassInfo.SchemaObjectClass);

                schemaBuilderObjectClass.AddSPSAttributeToClass(displayNameDeletedColumn, schemaClassInfoCi.SchemaObjectClass);

                schemaClassInfo.AttributeCollection.AddOnlyToCollection(displayNameCustomAttribute);
                schemaClassInfo.AttributeCollection.AddOnlyToCollection(displayNameDeletedAttribute);

                schemaClassInfoCi.AttributeCollection.AddOnlyToCollection(displayNameDeletedColumn);
            }

            var dataProtectionLoaderClass = new SPSClass(DataProtectionLoader.ClassId,
                DataProtectionLoader.ClassName, InternalType.Internal, ObjectClassType.BasicSchemaClass)
            { InternalProtectionLevel = ProtectionLevel.Internal };

            dataProtectionLoaderClass.AttributeCollection.AddOnlyToCollection(new SPSAttribute(DataProtectionLoader.TypeIdColumnId,
                DataProtectionLoader.TypeIdColumnName, AttributeAllowNull.AllowNull, AttributeType.GuidType, 0,
                AttributeProxyRole.ForProxy, InternalType.Internal, true));
            dataProtectionLoaderClass.AttributeCollection.AddOnlyToCollection(new SPSAttribute(DataProtectionLoader.ClassIdColumnId,
                DataProtectionLoader.ClassIdColumnName, AttributeAllowNull.AllowNull, AttributeType.GuidType, 0,
                AttributeProxyRole.ForProxy, InternalType.Internal, true));
            var ciIdSPSAttribute = new SPSAttribute(DataProtectionLoader.CiIdColumnId,
                DataProtectionLoader.CiIdColumnName, AttributeAllowNull.AllowNull,
                AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);
            dataProtectionLoaderClass.AttributeCollection.AddOnlyToCollection(ciIdSPSAttribute);
            var ddIdSPSAttribute = new SPSAttribute(DataProtectionLoader.DdIdColumnId,
                DataProtectionLoader.DdIdColumnName, AttributeAllowNull.AllowNull,
                AttributeType.GuidType,
                0, AttributeProxyRole.ForProxy, InternalType.Internal, true);
            dataProtectionLoaderClass.AttributeCollection.AddOnlyToCollection(ddIdSPSAttribute);
            var protectionStateSPSAttribute = new SPSAttribute(DataProtectionLoader.ProtectionStateColumnId,
                DataProtectionLoader.ProtectionStateColumnName,
                AttributeAllowNull.NotAllowNull, AttributeType.IntType,
                0, AttributeProxyRole.ForProxy, InternalType.Internal, true);
            dataProtectionLoaderClass.AttributeCollection.AddOnlyToCollection(protectionStateSPSAttribute);
            dataProtectionLoaderClass.AttributeCollection.AddOnlyToCollection(new SPSAttribute(DataProtectionLoader.UniqueColumnId,
                DataProtectionLoader.UniqueColumnName, AttributeAllowNull.NotAllowNull, AttributeType.BoolType, 0,
                AttributeProxyRole.ForProxy, InternalType.Internal, true));
            dataProtectionLoaderClass.AttributeCollection.AddOnlyToCollection(new SPSAttribute(DataProtectionLoader.RelationAttributeColumnId,
                DataProtectionLoader.RelationAttributeColumnName, AttributeAllowNull.AllowNull, AttributeType.StringType, 200,
                AttributeProxyRole.ForProxy, InternalType.Internal, true));

            schemaBuilderObjectClass.AddSPSClass(dataProtectionLoaderClass, PrimaryKeyIndex.PrimaryKeyClustered, false);
            schemaBuilder.Classes.AddOnlyToCollection(dataProtectionLoaderClass);

            // add index
            var dataProtectionLoaderIndexDd = new SPSIndex(DataProtectionLoader.IndexDdId,
                DataProtectionLoader.IndexDdName, InternalType.Internal, AttributeIndexType.Index);
            dataProtectionLoaderIndexDd.Attributes = new[] { ddIdSPSAttribute };
            dataProtectionLoaderIndexDd.IncludeAttributes.Add(protectionStateSPSAttribute);

            var schemaBuilderIndex = new SchemaBuilderDataIndex(schemaBuilderObjectClass);
            schemaBuilderIndex.AddSPSIndex(dataProtectionLoaderIndexDd, false);
            schemaBuilder.Index.AddOnlyToCollection(dataProtectionLoaderIndexDd);

            var dataProtectionLoaderIndexCi = new SPSIndex(DataProtectionLoader.IndexCiId,
                DataProtectionLoader.IndexCiName, InternalType.Internal, AttributeIndexType.Index);
            dataProtectionLoaderIndexCi.Attributes = new[] { ciIdSPSAttribute };
            dataProtectionLoaderIndexCi.IncludeAttributes.Add(protectionStateSPSAttribute);
            schemaBuilderIndex.AddSPSIndex(dataProtectionLoaderIndexCi, false);
            schemaBuilder.Index.AddOnlyToCollection(dataProtectionLoaderIndexCi);

            var attributeClass =
                schemaBuilder.Classes.FromName("BasicSchemaAttributeClass");
            var ignoredAttribute = new SPSAttribute(DataProtectionLoader.DataProtectionIgnoredColumnId,
                DataProtectionLoader.DataProtectionIgnoredColumnName,
                AttributeAllowNull.NotAllowNull,
                AttributeType.IntType,
                0,
                AttributeProxyRole.ForProxy,
                InternalType.Internal, true)
            { DefaultValue = 0 };
            schemaBuilderObjectClass.AddSPSAttributeToClass(ignoredAttribute, attributeClass.SchemaObjectClass);
            attributeClass.AttributeCollection.AddOnlyToCollection(ignoredAttribute);

            // Saved first so that the ProtectionLevel, Precision and Scale columns exist for the
            // UPDATEs below.
            schemaBuilderObjectClass.SaveChanges();

            // For example, a schema class row with ClassType 8 gets ProtectionLevel 5 and any
            // other schema class gets 1. Rows with IsSchemaObject 0 keep the default 0.
            schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(schemaManager.DefaultDataConnector, @"UPDATE dbo.SchemaObjectClass SET ProtectionLevel= CASE WHEN ClassType = 8 THEN 5 ELSE 1 END WHERE IsSchemaObject <> 0
UPDATE dbo.SchemaObjectRelation SET ProtectionLevel= 1 WHERE IsSchemaObject <> 0");
            // Attributes with ValueType 15 get Precision 19 and Scale 4.
            schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(schemaManager.DefaultDataConnector, string.Format(@"UPDATE dbo.SchemaObjectAttribute SET [Precision] = {0}, Scale = {1} WHERE [ValueType] = {2}", 19, 4, 15));


            var schemaBuilderHistory = new SchemaBuilderHistory(schemaBuilderObjectClass);
            foreach (var objectClass in schemaManager.ObjectClasses)
            {
                // Only classes with at least one attribute flagged IsDisabledHistoryAttribute get
                // their history trigger rebuilt.
                if (objectClass.AttributeTable.Exists(a => a.IsDisabledHistoryAttribute))
                {
                    schemaBuilderHistory.CreateHistoryTriggerForClass(objectClass);
                }
            }
        }

        /// <summary>
        /// Widens the relation Name to 250.
        /// </summary>
        private static void UpdateTo151_150(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // The relation class is looked up by its GUID key. Its Name column is widened to 250.
            var schemaObjectRelationClass = schemaBuilder.Classes[SchemaManager.SchemaObjectRelationGuid];
            var nameAttribute = schemaObjectRelationClass.AttributeCollection.FromName("Name");
            schemaBuilderObjectClass.ResizeSPSAttribute(nameAttribute, 250);
        }

        /// <summary>
        /// Removes staging types whose names start with ST- and all staging classes. It then
        /// rebuilds security views, clears the rule cache, and recreates the history procedures.
        /// </summary>
        private static void UpdateTo152_151(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            SchemaBuilderObjectType schemaBuilderObjectType = new SchemaBuilderObjectType(schemaBuilderObjectClass);

            // Special run version 13.2
            var schemaObjectTypesForRemove = schemaManager.ObjectTypes.Where(
                type => type.Name.ToUpper().StartsWith("ST-")).ToList();
            foreach (var schemaObjectTypeForRemove in schemaObjectTypesForRemove)
            {
                // Types named ST- that are not staging types are kept.
                if (schemaObjectTypeForRemove.IsSchemaObject == InternalType.Staging)
                    schemaBuilderObjectType.RemoveSPSType(schemaBuilder.Types[schemaObjectTypeForRemove.ID]);
            }

            // Remove all Staging Table
            var schemaClassesForRemove = schemaManager.ObjectClasses.Where(
                c => c.ClassType == ObjectClassType.StagingClass).ToList();
            foreach (var schemaClassForRemove in schemaClassesForRemove)
            {
                // Every StagingClass is removed, whatever its name.
                schemaBuilderObjectClass.RemoveSPSClass(schemaBuilder.Classes[schemaClassForRemove.ID]);
            }
            if (schemaManager.IsSecurityInitialized)
            {
                schemaManager.SecurityManager.ReadSecuritySchema(schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
                var securitySchema = new SecuritySchemaBuilder(schemaManager,
                    schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
                securitySchema.CreateSecurityViews(schemaBuilderObjectClass);
                securitySchema.SaveSecuritySchema();

                // Clean Rule cache
                schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(schemaManager.DefaultDataConnector, "DELETE FROM PLSCUserRuleCache");
            }

            // Create new Proc without "IF EXISTS" only with version 13.2
            using (var schemaBuilderHistory = new SchemaBuilderHistory(schemaBuilderObjectClass))
            {
                // The history builder sits in a using block and is disposed right after the
                // procedures are created.
                schemaBuilderHistory.CreateTransactionProcedures();
            }
        }

        /// <summary>
        /// Adds a nullable CompatibilityLevel int with default 1 and a fixed ID to the data
        /// connector class, and caches it.
        /// </summary>
        private static void UpdateTo153_152(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            var schemaClassInfoClass = schemaBuilder.Classes.FromName("BasicSchemaDataConnector");

            var columnCompatibilityLevel = new SPSAttribute(SchemaManager.CompatibilityLevelAttributeGuid, "CompatibilityLevel",
                AttributeAllowNull.AllowNull, AttributeType.IntType, 0,
                AttributeProxyRole.ForProxy, InternalType.BasicInternal, true) { DefaultValue = 1 };

            schemaBuilderObjectClass.AddSPSAttributeToClass(columnCompatibilityLevel, schemaClassInfoClass.SchemaObjectClass);
            schemaClassInfoClass.AttributeCollection.AddOnlyToCollection(columnCompatibilityLevel);
        }

        /// <summary>
        /// Adds ArchiveSchema with default 0. It then reapplies common rules, tree procedures and
        /// security triggers.
        /// </summary>
        private static void UpdateTo154_153(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // Deconstruction in the foreach below works on Tuple<string, Guid> through the
            // framework's Deconstruct extension for tuples.
            var versionedClasses = new List<Tuple<string, Guid>>();
            versionedClasses.Add(new Tuple<string, Guid>("BasicSchemaObjectClass", ObjectClass.ArchiveSchemaID));
            versionedClasses.Add(new Tuple<string, Guid>("BasicSchemaObjectType", ObjectType.ArchiveSchemaID));

            foreach (var (className, archiveSchemaId) in versionedClasses)
            {
                var classInfo = schemaBuilder.Classes.FromName(className);
                var archiveSchemaColumn = new SPSAttribute(archiveSchemaId, "ArchiveSchema", AttributeAllowNull.NotAllowNull,
                    AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, false)
                        { DefaultValue = 0 };

                schemaBuilderObjectClass.AddSPSAttributeToClass(archiveSchemaColumn, classInfo.SchemaObjectClass);
                classInfo.AttributeCollection.AddOnlyToCollection(archiveSchemaColumn);
            }

            var schemaBuilderDbRules = new SchemaBuilderDbRules(schemaBuilderObjectClass);

            foreach (ObjectClass objectClass in schemaManager.Classes)
                if (objectClass.ClassType == ObjectClassType.CustomCommonClass)
                {
                    // Common rules are rebuilt only for CustomCommonClass classes, after the
                    // ArchiveSchema columns exist.
                    schemaBuilderDbRules.AddCommonRulesToDb(objectClass, true, objectClass.FirstTable.StoredIn);
                }

            foreach (var objectTreeStructure in schemaManager.ObjectTreeStructures)
            {
                var schemaBuilderHierarchie = new Hierarchie.SchemaBuilderObjectTreeStructure(schemaBuilderObjectClass);
                // A new tree builder recreates the procedures for each structure.
                schemaBuilderHierarchie.RecreateStructureProcedures(objectTreeStructure);
            }

            if (schemaManager.IsSecurityInitialized)
            {
                schemaManager.SecurityManager.ReadSecuritySchema(schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
                var securitySchema = new SecuritySchemaBuilder(schemaManager,
                    schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
                // The security schema is re-read before the trigger is updated.
                securitySchema.UpdateSecurityTrigger(schemaBuilderObjectClass);
            }
        }

        /// <summary>
        /// Rebuilds the autonumber trigger for every type with an autonumber attribute.
        /// </summary>
        private static void UpdateTo157_156(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // The query is not materialized; the loop below enumerates it once.
            var typeWithAutoNumbering =
                schemaManager.ObjectTypes.Where(t => t.AutoNumberAttribute != null);
            foreach (var schemaObjectType in typeWithAutoNumbering)
            {
                // Digits and prefix come from the builder's cached type, not from the manager's
                // type.
                var type = schemaBuilder.Types[schemaObjectType.ID];
                schemaBuilderObjectClass.SchemaBuilderObjectType.UpdateAutoNumberTrigger(
                    type,
                    type.AutoNumberAttribute,
                    type.AutoNumberDigits,
                    type.AutoNumberPrefix);
            }
        }

        /// <summary>
        /// Only when security is initialized: on a common class with an archive schema, it
        /// recomputes the Security columns in archive.SPSCommonClassBase, then recreates the
        /// security views.
        /// </summary>
        private static void UpdateTo158_157(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            if (schemaManager.IsSecurityInitialized)
            {
                if (schemaManager.ContainsClass("SPSCommonClassBase"))
                {
                    var commonClass = schemaManager.GetClass("SPSCommonclassBase");
                    if (commonClass.HasArchiveSchema)
                    {
                        // Sets the Security columns on archived rows from the matching org unit,
                        // location or cost center ID. When no match is found, the current value is
                        // kept. Each part is added only if the column exists.
                        var archiveUpdateQuery = @"update c set ID=c.ID
 " + (commonClass.AttributeTable.Contains("Security-OU") ? ",[Security-OU]=isnull([OU].ID, c.OU)" : "") + @"
 " + (commonClass.AttributeTable.Contains("Security-Location") ? ",[Security-Location]=isnull([Location].ID, c.Location)" : "") + @"
 " + (commonClass.AttributeTable.Contains("Security-CostCenter") ? ",[Security-CostCenter]=isnull([CostCenter].ID, c.CostCenter)" : "") + @"
from archive.SPSCommonClassBase c
 " + (commonClass.AttributeTable.Contains("Security-OU") ? "LEFT JOIN dbo.[SPSOrgUnitClassBase] [OU] ON [OU].[UsedInTypeSPSOrgUnitType] = c.[UsedInType] AND \r\n\tc.[TypeId] = '616bc344-e2b4-408a-bf24-c2f7bda72745'" : "") + @"
 " + (commonClass.AttributeTable.Contains("Security-Location") ? "LEFT JOIN dbo.[SPSLocationClassBase] [Location] ON [Location].[UsedInTypeSPSLocationType] = c.[UsedInType] AND \r\n\tc.[TypeId] = '5d8bc342-8e64-485f-b066-d4885b38fd15'" : "") + @"
 " + (commonClass.AttributeTable.Contains("Security-CostCenter") ? "LEFT JOIN dbo.[SPSCostCenterClassBase] [CostCenter] ON [CostCenter].[UsedInTypeSPSCostCenterType] = c.[UsedInType] AND \r\n\tc.[TypeId] = 'e36dca9b-9ba9-4544-a690-29b6f492b764'" : "") + @"
";
                        schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(schemaManager.DefaultDataConnector, archiveUpdateQuery);
                    }
                }

                schemaManager.SecurityManager.ReadSecuritySchema(schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
                var securitySchema = new SecuritySchemaBuilder(schemaManager,
                    schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
                securitySchema.CreateSecurityViews(schemaBuilderObjectClass);
                securitySchema.SaveSecuritySchema();
            }
        }

        /// <summary>
        /// Updates the security trigger when security is initialized. If SPSCommonClassBase exists,
        /// it then touches rows whose Security-CostCenter differs from CostCenter, or rows of one
        /// fixed type ID, so they pass through the updated trigger.
        /// </summary>
        private static void UpdateTo159_158(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            if (!schemaManager.IsSecurityInitialized) return;
            schemaManager.SecurityManager.ReadSecuritySchema(schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
            var securitySchemaBuilder = new SecuritySchemaBuilder(schemaManager,
                schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
            securitySchemaBuilder.UpdateSecurityTrigger(schemaBuilderObjectClass);
            if (!schemaManager.ContainsClass("SPSCommonClassBase")) return;
            // The self-assignment changes no data but runs update triggers on the selected rows.
            var performSecuritySql = @"update SPSCommonClassBase set CostCenter=CostCenter where [Security-CostCenter]<>CostCenter or TypeID='E36DCA9B-9BA9-4544-A690-29B6F492B764'";
            schemaBuilderObjectClass.CommandBuilder.ExecuteNonQuery(schemaManager.DefaultDataConnector, performSecuritySql);
        }

        /// <summary>
        /// Adds CustomPickupVersionDate to the version class, not null and defaulting to the
        /// current UTC time. Because of the default, the version INSERT, which does not name this
        /// column, still succeeds.
        /// </summary>
        private static void UpdateTo160_159(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            var versionClass = schemaManager.GetClass(SchemaManager.VersionClassGuid);
            // Nothing is done if the version class is missing or the column already exists, so a
            // rerun is harmless.
            if (versionClass == null || versionClass.AttributeTable.Contains("CustomPickupVersionDate"))
            {
                return;
            }

            var customPickupVersionDateAttribute = new SPSAttribute(
                SchemaManager.CustomPickupVersionDateAttributeGuid, "CustomPickupVersionDate",
                AttributeAllowNull.NotAllowNull, AttributeType.DateType, 0, AttributeProxyRole.ForProxy, InternalType.BasicInternal, false)
            { DefaultValue = DateTime.UtcNow };
            schemaBuilderObjectClass.AddSPSAttributeToClass(customPickupVersionDateAttribute, versionClass);
        }

        /// <summary>
        /// Refreshes the security trigger, but only when security is initialized and
        /// SPSCommonClassBase exists.
        /// </summary>
        private static void UpdateTo161_160(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            /*A security trigger update is needed because the name of security enabled classes changed
            with version 13.3*/
            if (!schemaManager.IsSecurityInitialized) return;
            if (!schemaManager.ContainsClass("SPSCommonClassBase")) return;
            schemaManager.SecurityManager.ReadSecuritySchema(schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
            var securitySchemaBuilder = new SecuritySchemaBuilder(schemaManager,
                schemaBuilderObjectClass.CommandBuilder.SPSTransaction);
            securitySchemaBuilder.UpdateSecurityTrigger(schemaBuilderObjectClass);
        }

        /// <summary>
        /// Widens Value and CustomValue of the meta info class. CustomValue was added with length
        /// 1024 at minor 50.
        /// </summary>
        private static void UpdateTo162_161(SchemaBuilder schemaBuilder, SchemaManager schemaManager,
            SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            // Both columns are widened to SchemaMetaInfo.MaxValueSize.
            var schemaMetaInfoClass = schemaBuilder.Classes[SchemaMetaInfo.SchemaID];

            // This Update is needed because until version 13.4 the setting the localized field for a language class didn't
            // work and the columns Value & Customvalue are used locaized.
            var valueAttribute = schemaMetaInfoClass.AttributeCollection.FromName("Value");
            schemaBuilderObjectClass.ResizeSPSAttribute(valueAttribute, SchemaMetaInfo.MaxValueSize);

            var customValueAttribute = schemaMetaInfoClass.AttributeCollection.FromName("CustomValue");
            schemaBuilderObjectClass.ResizeSPSAttribute(customValueAttribute, SchemaMetaInfo.MaxValueSize);
        }
    }
}
