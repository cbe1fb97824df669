/*
 * Maintains the cross-reference table that links staging objects of one type with production
 * objects and an import action. The constructor binds it to the schema class
 * Prefix-CR-ProductionName. InsertMatch and DeleteMatch fill the table at once, each in its own
 * transaction, while CheckSchema, BuildImport, Delete and PrepareInsert only append ASQL commands
 * to a chain that StagingType runs later. Checks OR an ImportCheck value into [Import-Check] on
 * offending rows, which StagingType then counts.
 */
using System;
using System.Text;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.DataProtection;
using talnerex.SPS.DataLayer.Staging.Collections;

namespace talnerex.SPS.DataLayer.Staging
{
    public class TypeCrossReference : CrossReference
    {
        /// <summary>
        /// The base receives Prefix-ProductionName as the staging name; Name is then replaced by
        /// the cross-reference class name, which must exist in the schema or
        /// SPSSchemaBuilderException is thrown.
        /// </summary>
        internal TypeCrossReference(string prefix, string productionName, string typeClassName, StagingType typeContainer) : base(prefix, prefix+"-"+productionName, typeClassName, typeContainer)
        {
            this.Name = prefix + "-CR-" + productionName;
            if (!SchemaManager.ContainsClass(Name))
                throw new SPSSchemaBuilderException( typeof(TypeCrossReference),"CrossReferenceClassNotFound",Name);
            this.ID = SchemaManager.GetClass(Name).ID;
        }


        public override CrossReferenceType Referenced
        {
            get
            {
                return CrossReferenceType.Type;
            }
        }

        /// <summary>
        /// Adds a row for each staging object that no production object satisfies where for; where
        /// is an ASQL condition inserted verbatim into the subquery. Staging receives the staging
        /// ID, followed by any extra column pairs, so both extra lists must line up. Runs at once
        /// with history disabled and rolls back on failure.
        /// </summary>
        public override void InsertMatch(String where, String additionalColumnsTarget, String additionalColumnsSource)
        {
            String matchColumnsTarget = "Staging";
            if (!String.IsNullOrEmpty(additionalColumnsTarget))
                matchColumnsTarget += ", " + additionalColumnsTarget;

            String matchColumnsSource = "Staging.ID as StagingID";
            if (!String.IsNullOrEmpty(additionalColumnsSource))
                matchColumnsSource += ", " + additionalColumnsSource;

            String iWhere = " NOT EXISTS(SubQuery([" + this.ProductionName + "] AS production, production.id, " + where + "))";

            InsertQueryCommand icmd = new InsertQueryCommand(this.ID, matchColumnsTarget, "[" + this.StagingName + "] as Staging", true, matchColumnsSource, iWhere, SchemaManager);

            icmd.AsqlParameters.Merge(Parameters);

            try
            {
                icmd.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, null, StagingType.CommandTimeOut, true);
                icmd.Execute();
                icmd.CommitTransaction();
            }
            catch
            {
                icmd.RollBackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Mirror of InsertMatch: adds a row with Production set for each production object that no
        /// staging object satisfies where for.
        /// </summary>
        public override void DeleteMatch(String where, String additionalColumnsTarget, String additionalColumnsSource)
        {
            String iWhere = " NOT EXISTS(SubQuery([" + StagingName + "] AS staging, staging.id, " + where + "))";

            String matchColumnsTarget = "Production";
            if (!String.IsNullOrEmpty(additionalColumnsTarget))
                matchColumnsTarget += ", " + additionalColumnsTarget;

            String matchColumnsSource = "Production.ID as ProductionID";
            if (!String.IsNullOrEmpty(additionalColumnsSource))
                matchColumnsSource += ", " + additionalColumnsSource;

            InsertQueryCommand icmd = new InsertQueryCommand(this.ID, matchColumnsTarget, "[" + ProductionName + "] as Production", true, matchColumnsSource, iWhere, SchemaManager);

            icmd.AsqlParameters.Merge(Parameters);

            try
            {
                icmd.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, null, StagingType.CommandTimeOut, true);
                icmd.Execute();
                icmd.CommitTransaction();
            }
            catch
            {
                icmd.RollBackTransaction();
                throw;
            }
        }

        /// <summary>
        /// After the base checks and the data-protection check, appends checks per related class of
        /// the production type. A missing staging class, or one that ignores inserts though
        /// mandatory while the type imports inserts, marks InsertManadatoryClassNotExists.
        /// Otherwise mandatory attributes are checked, and only when the type imports inserts: an
        /// insert check when mandatory attributes require it, and a uniqueness check for
        /// cardinality One, or ZeroOrOne when the class imports inserts; OneOrMany gets none.
        /// </summary>
        internal override CommandBase CheckSchema(CommandBase commandQueue)
        {
            commandQueue = base.CheckSchema(commandQueue);

            commandQueue = CheckCrossReferenceProtectedTypes(commandQueue);

            foreach (ObjectClass relatedClass in TypeContainer.ProductionObjectType.RelatedClasses)
            {
                // Staging classes are looked up as Prefix-<production class name>; the indexer
                // returns null if absent.
                StagingClass sc = TypeContainer.Classes[TypeContainer.Prefix + "-" + relatedClass.Name];

                if (sc == null || (sc.IgnoreOnInsert && sc.IsMandatory && !TypeContainer.IgnoreOnInsert))
                {
                    commandQueue = CheckCrossReferenceHasInserts(commandQueue, ImportCheck.InsertManadatoryClassNotExists);
                }
                else
                {
                    commandQueue = CheckMandatoryAttributes(commandQueue, relatedClass, out Boolean mandatoryAttributeInserts);

                    if (TypeContainer.IgnoreOnInsert)
                        continue;

                    if (mandatoryAttributeInserts)
                        commandQueue = CheckTypeHasInsertsIntoClass(commandQueue, ImportCheck.InsertMandatoryAttributeNotSet, sc);

                    if (sc.Cardinality == Cardinality.One)
                        commandQueue = CheckTypeUniqueClassSchemaOnInsert(commandQueue, sc.StagingObjectClass);
                    else if (sc.Cardinality == Cardinality.OneOrMany)
                        continue;
                    else if (sc.Cardinality == Cardinality.ZeroOrOne && !sc.IgnoreOnInsert)
                        commandQueue = CheckTypeUniqueClassSchemaOnInsert(commandQueue, sc.StagingObjectClass);
                }
            }
            return commandQueue;
        }

        /// <summary>
        /// Marks rows whose production object appears in the data-protection class, that have a
        /// staging object and whose action is not Ignore; the value is ORed into [Import-Check] so
        /// earlier bits stay.
        /// </summary>
        private CommandBase CheckCrossReferenceProtectedTypes(CommandBase commandQueue)
        {
            UpdateQueryCommand dataProtectionCheck = new UpdateQueryCommand(
                                                ID,
                                                "[Import-Check]",
                                                ((uint)ImportCheck.DataProtection).ToString(System.Globalization.CultureInfo.InvariantCulture) + "|[Import-Check] as error",
                                                "SubQuery([" + DataProtectionLoader.ClassName + "] AS CR, COUNT(CR.*), CR." + DataProtectionLoader.CiIdColumnName + " = base.production) > 0 and staging is not null and [import-action] <> " + ((int)ImportAction.Ignore).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                                UpdateQueryCommand.UniqueError.Check,
                                                SchemaManager)
            { ForceRecompile = true };
            commandQueue = AddToQueue(commandQueue, dataProtectionCheck);
            return commandQueue;
        }

        internal CommandBase BuildImport(CommandBase commandQueue, ImportAction action)
        {
            if (TypeContainer.IgnoreOnInsert)
                return commandQueue;

            if (action == ImportAction.Insert)
            {
                StringBuilder matchColumnsTarget = new StringBuilder("ID");
                StringBuilder matchColumnsSource = new StringBuilder("CR.[Import-NewID] as ImportNewID");

                AsqlBuilder asqlBuilder = AsqlBuilder.GetColumnBuilder(TypeContainer, Prefix + "-" + TypeContainer.ProductionObjectType.SchemaObjectClass.Name, Prefix);
                asqlBuilder.BuildCommonClassAsqlAttributes(matchColumnsTarget, matchColumnsSource);

                asqlBuilder.BuildAttributesAsql(matchColumnsTarget, matchColumnsSource, ImportAction.Insert);

                InsertQueryCommand iCommand = new InsertQueryCommand(
                    ProductionID, matchColumnsTarget.ToString(), "[" + this.Name + "] as CR", true, matchColumnsSource.ToString(), "CR[[Import-Action] = " + ((int)ImportAction.Insert) + " AND [Staging] > @PagingStart AND [Staging] <= @PagingEnd]", SchemaManager);

                commandQueue = AddToQueue(commandQueue, iCommand);
            }

            return commandQueue;
        }

        /// <summary>
        /// Queues deletion of production objects whose cross-reference row has action Delete,
        /// limited to the current page. Calls Add on the chain directly, so it needs a non-null
        /// chain.
        /// </summary>
        internal CommandBase Delete(CommandBase commandQueue)
        {
            StringBuilder where = new StringBuilder();

            where.AppendFormat(" [{1}-Production-CR-{0}][=[Import-Action] = {2} AND [Staging] > @PagingStart AND [Staging] <= @PagingEnd]",
                ProductionName,
                Prefix,
                (int)ImportAction.Delete);
            DeleteQueryCommand deleteCmd = new DeleteQueryCommand(ProductionID, where.ToString(), SchemaManager);

            commandQueue.Add(deleteCmd);

            return commandQueue;
        }

        /// <summary>
        /// After the base preparation, for every class cross reference whose staging class imports
        /// inserts, adds an Insert row for each staging class row whose staging object is marked
        /// Insert in the type cross reference and which has no class cross-reference row yet, so a
        /// rerun adds no duplicates.
        /// </summary>
        internal override CommandBase PrepareInsert(CommandBase commandQueue)
        {
            commandQueue = base.PrepareInsert(commandQueue);

            foreach (CrossReference cr in TypeContainer.ClassCrossReferences)
            {
                if (cr is ClassCrossReference classCrossReference && !classCrossReference.StagingClass.IgnoreOnInsert)
                {
                    InsertQueryCommand icmd = new InsertQueryCommand(classCrossReference.ID, "Staging, [Import-Action]", "[" + classCrossReference.StagingName + "] as StagingClass"
                                                , true, "StagingClass.ID as stID, " + ((int)ImportAction.Insert).ToString(System.Globalization.CultureInfo.InvariantCulture) + " as ia", "StagingClass.=TypeContext([" + TypeContainer.StagingObjectType.Name + "]).=[Staging-CR].=[Import-Action] = " + ((int)ImportAction.Insert).ToString(System.Globalization.CultureInfo.InvariantCulture) + " and StagingClass.<[Staging-CR].ID is null", SchemaManager)
                    { ForceRecompile = true };
                    AddToQueue(commandQueue, icmd);
                }
            }

            return commandQueue;
        }

        /// <summary>
        /// Marks Insert rows that have a cross-reference row for the same staging object and for
        /// which the .&lt;[related…] path from staging into stagingClass finds a row, ORing
        /// importCheck into [Import-Check].
        /// </summary>
        private CommandBase CheckTypeHasInsertsIntoClass(CommandBase commandQueue, ImportCheck importCheck, StagingClass stagingClass)
        {
            UpdateQueryCommand infoCommand = new UpdateQueryCommand(
                ID,
                "[Import-Check]",
                ((int)importCheck).ToString(System.Globalization.CultureInfo.InvariantCulture) + "|[Import-Check] as error",
                "SubQuery([" + Name + "] AS CR, COUNT(CR.*), CR.staging = base.staging) > 0 and staging.<[related" + stagingClass.Name + "].ID is not null and [import-action] = " + ((int)ImportAction.Insert).ToString(System.Globalization.CultureInfo.InvariantCulture),
                UpdateQueryCommand.UniqueError.Check,
                SchemaManager
                )
            { ForceRecompile = true };

            return AddToQueue(commandQueue, infoCommand);
        }

        /// <summary>
        /// Marks Insert rows whose staging object has more than one related row of objectClass
        /// across Insert rows, setting the UniqueConstraint bit and writing the class ID to
        /// [Import-ClassCheck]. Example: two related rows give a count of 2 &gt; 1, so the row is
        /// flagged; one row passes.
        /// </summary>
        private CommandBase CheckTypeUniqueClassSchemaOnInsert(CommandBase commandQueue, ObjectClass objectClass)
        {
            StringBuilder where = new StringBuilder();

            where.AppendFormat("SubQuery([{0}] AS CR, COUNT(CR.=Staging.=[Related{1}].*),\r\n CR.staging = base.staging and (CR.[import-action] = {2})) > 1 and [import-action] = {2}",
                Name,
                objectClass.Name,
                (int)ImportAction.Insert);

            UpdateQueryCommand infoCommand = new UpdateQueryCommand(
                ID,
                "[Import-Check],[Import-ClassCheck]",
                ((int)ImportCheck.UniqueConstraint).ToString(System.Globalization.CultureInfo.InvariantCulture) + "|[Import-Check] as error, '" + objectClass.ID.ToString() + "' as classCheck",
                where.ToString(),
                UpdateQueryCommand.UniqueError.Check,
                SchemaManager
                )
            { ForceRecompile = true };

            return AddToQueue(commandQueue, infoCommand);
        }
    }
}
