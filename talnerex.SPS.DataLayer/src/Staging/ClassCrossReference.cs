/*
 * Links the objects of one staging class to the objects of its production class within a staging
 * type, through a schema class named Prefix-CR-ProductionName whose ID the constructor resolves.
 * InsertMatch and DeleteMatch each build an InsertQueryCommand that fills this cross-reference
 * class, from staging rows or from production rows. Each runs in its own ReadCommitted
 * transaction, which is rolled back before the exception is rethrown. CheckSchema runs the base
 * checks first, then appends further validation commands to the queue it is given and returns the
 * new queue, so callers must keep using the returned value.
 */
using System;
using System.Data;
using System.Text;
using Valnonex.Resources;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Staging
{
    public class ClassCrossReference : CrossReference
    {
        private readonly StagingClass stagingClass;

        /// <summary>
        ///     Initialisiert eine neue Instanz der <see cref="ClassCrossReference" /> Klasse
        /// </summary>
        /// <param name="stagingClass">Das <see cref="StagingClass" /> Objekt, welches den Stagingbereich der Klasse darstellt</param>
        /// <param name="typeContainer">Das <see cref="StagingType" /> Objekt, welches die Staging Klasse enthält</param>
        internal ClassCrossReference(StagingClass stagingClass, StagingType typeContainer)
            : base(stagingClass.Prefix, stagingClass.Prefix + "-" + stagingClass.ProductionName,
                stagingClass.ProductionName, typeContainer)
        {
            // Replaces the name passed to the base constructor with the cross-reference form, e.g.
            // prefix "Imp" and production name "Address" give "Imp-CR-Address".
            Name = stagingClass.Prefix + "-" + "CR" + "-" + stagingClass.ProductionName;

            // The class must already exist in the schema, because its ID is read from it below;
            // otherwise construction fails with the name in the exception.
            if (!SchemaManager.ContainsClass(Name))
            {
                throw new SPSSchemaBuilderException(typeof(ClassCrossReference), "CrossReferenceClassWithNameNotFound",
                    Name);
            }

            ID = SchemaManager.GetClass(Name).ID;
            this.stagingClass = stagingClass;
        }

        /// <summary>
        ///     Liefert den <see cref="CrossReferenceType" /> dieser Querverweisklasse
        /// </summary>
        public override CrossReferenceType Referenced => CrossReferenceType.MultiClass;

        /// <exclude />
        /// <summary>
        ///     Prüft benutzerdefinierte Inserts.
        /// </summary>
        /// <param name="where">Eine Where Bedingung</param>
        /// <param name="additionalColumnsTarget">Weitere Spalten des Ziels</param>
        /// <param name="additionalColumnsSource">Weitere Spalten der Quelle</param>
        public override void InsertMatch(string where, string additionalColumnsTarget, string additionalColumnsSource)
        {
            // The condition is required here because it is embedded in the NOT EXISTS subquery
            // below and cannot be left empty there.
            if (string.IsNullOrEmpty(where))
            {
                throw new ArgumentException(ResourceHelper.GetString(typeof(ClassCrossReference), "WhereNotEmpty"),
                    "where");
            }

            // Target and source lists start with the staging link and grow together, e.g. extra
            // target "Foo" and extra source "S.Bar" give "Staging, Foo" and "Staging.ID as
            // StagingID, S.Bar".
            var columnsTarget = "Staging";

            if (!string.IsNullOrEmpty(additionalColumnsTarget))
            {
                columnsTarget += ", " + additionalColumnsTarget;
            }

            var columnsSource = "Staging.ID as StagingID";

            if (!string.IsNullOrEmpty(additionalColumnsSource))
            {
                columnsSource += ", " + additionalColumnsSource;
            }

            // Keeps only staging rows for which no row of the production class matches the
            // caller's condition and belongs to the production object already linked to the
            // staging object's type through its Staging-CR reference.
            string checkWhere =
                string.Format(
                    @" NOT EXISTS(SubQuery([{0}] AS production, production.id, {1}
 AND Staging.=TypeContext([{2}]).=[Staging-CR].=production = production.=[{3}])) ",
                    ProductionName, where, TypeContainer.StagingObjectType.Name,
                    TypeContainer.ProductionObjectType.GetUsedInTypeColumnName(ProductionClass));

            // Reads from the staging class aliased as Staging and writes into this cross-reference
            // class, identified by ID.
            var ic = new InsertQueryCommand(
                ID,
                columnsTarget,
                "[" + StagingName + "] as Staging",
                true,
                columnsSource,
                checkWhere,
                SchemaManager);

            // Parameters set on this cross reference are merged into the command's ASQL parameters
            // before execution.
            ic.AsqlParameters.Merge(Parameters);

            try
            {
                ic.BeginTransaction(IsolationLevel.ReadCommitted, null,
                    StagingType.CommandTimeOut, true);
                ic.Execute();
                ic.CommitTransaction();
            }
            catch
            {
                ic.RollBackTransaction();
                throw;
            }
        }

        /// <exclude />
        /// <summary>
        ///     Prüft benutzerdefinierte Deletes.
        /// </summary>
        /// <param name="where">Eine Where Bedingung</param>
        /// <param name="additionalColumnsTarget">Weitere Spalten des Ziels</param>
        /// <param name="additionalColumnsSource">Weitere Spalten der Quelle</param>
        public override void DeleteMatch(string where, string additionalColumnsTarget, string additionalColumnsSource)
        {
            // Selects production rows whose owning production object is referenced by a type-level
            // cross-reference entry with the Update action, and which do not match the caller's
            // condition.
            var checkWhere =
                $@"EXISTS(SubQuery([{TypeContainer.TypeCrossReference.Name}] AS staging, staging.id, 
staging.=production = Production.[{TypeContainer.ProductionObjectType.GetUsedInTypeColumnName(ProductionName)}] AND
 staging.=[Import-Action] = {(int) ImportAction.Update}))
 and NOT {where}
";

            // Mirrors InsertMatch, but the target column Production is filled from the production
            // row's ID.
            var columnsTarget = "Production";

            if (!string.IsNullOrEmpty(additionalColumnsTarget))
            {
                columnsTarget += ", " + additionalColumnsTarget;
            }

            var columnsSource = "Production.ID as ProductionID";

            if (!string.IsNullOrEmpty(additionalColumnsSource))
            {
                columnsSource += ", " + additionalColumnsSource;
            }


            // Here the source is the production class aliased as Production, not the staging
            // class.
            var ic = new InsertQueryCommand(
                ID,
                columnsTarget,
                "[" + ProductionName + "]" + " as Production",
                true,
                columnsSource,
                checkWhere,
                SchemaManager);

            ic.AsqlParameters.Merge(Parameters);

            try
            {
                ic.BeginTransaction(IsolationLevel.ReadCommitted, null,
                    StagingType.CommandTimeOut, true);
                ic.Execute();
                ic.CommitTransaction();
            }
            catch
            {
                ic.RollBackTransaction();
                throw;
            }
        }

        /// <exclude />
        public StagingClass StagingClass => stagingClass;

        /// <exclude />
        /// <summary>
        ///     Fügt die Schemaprüfungen der Klasse zur Befehlswarteschlange hinzu.
        /// </summary>
        /// <param name="commandQueue">Ein Asql Command</param>
        internal override CommandBase CheckSchema(CommandBase commandQueue)
        {
            // Base checks are queued first, and the checks below are appended after them in this
            // order.
            commandQueue = base.CheckSchema(commandQueue);

            var sc = TypeContainer.Classes[StagingName];
            bool hasSysVirtualAttributeWithoutDefaultValue;

            // The out flag reports a sys-virtual mandatory attribute without a default value; in
            // that case inserts into this cross reference are flagged with
            // InsertMandatoryAttributeNotSet.
            commandQueue = CheckMandatoryAttributes(commandQueue,
                sc.ProductionObjectClass,
                out hasSysVirtualAttributeWithoutDefaultValue);

            if (hasSysVirtualAttributeWithoutDefaultValue)
                commandQueue = CheckCrossReferenceHasInserts(commandQueue,
                    ImportCheck.InsertMandatoryAttributeNotSet);

            // A class allowing at most one instance gets the uniqueness check unless it is ignored
            // on insert; a class requiring at least one gets the deletion check instead. A single
            // cardinality value means at most one of the two applies.
            if (!sc.IgnoreOnInsert &&
                sc.Cardinality == Cardinality.ZeroOrOne)
            {
                commandQueue = CheckClassUniqueClassSchema(
                    commandQueue,
                    sc.StagingObjectClass);
            }

            if (sc.Cardinality == Cardinality.OneOrMany)
            {
                commandQueue = CheckClassMandatoryClassDelete(
                    commandQueue,
                    sc.StagingObjectClass);
            }

            return commandQueue;
        }

        /// <summary>
        /// Counts the class links a staging object would end up with: inserts in this cross
        /// reference for the same staging object, minus deletes here for production objects linked
        /// to that object's type, plus existing related rows reached through the type-level cross
        /// reference ({4}-CR-{5}) with the Update action. Inserted rows are flagged when the total
        /// exceeds 1, e.g. 2 inserts, 0 deletes and 0 existing give 2.
        /// </summary>
        private CommandBase CheckClassUniqueClassSchema(
            CommandBase commandQueue,
            talnerex.SPS.DataLayer.Schema.Internal.ObjectClass objectClass)
        {
            var checkWhere = new StringBuilder();
            checkWhere.AppendFormat(
                @"([import-action] = {2}) and 
(SubQuery([{0}] AS CR, COUNT(CR.*), CR.=staging.=[{1}] = base.=staging.=[{1}] and CR.[import-action] = {2}) -
 SubQuery([{0}] AS CR, COUNT(CR.*), CR.=production.=[{6}] = base.=staging.=[{1}].=[Staging-CR].=production
 and CR.[import-action] = {3}) +
 SubQuery([{4}-CR-{5}] AS CR, COUNT(CR.=production.=Related{7}.*), CR.staging = base.=staging.=[{1}] and CR.[import-action] = {8})) > 1",
                Name,
                TypeContainer.StagingObjectType.GetUsedInTypeColumnName(stagingClass.StagingObjectClass),
                (int) ImportAction.Insert,
                (int) ImportAction.Delete,
                TypeContainer.Prefix,
                TypeContainer.ProductionName,
                TypeContainer.ProductionObjectType.GetUsedInTypeColumnName(ProductionClass),
                ProductionName,
                (int) ImportAction.Update
            );

            // Sets Import-Check to MultipleCrossReference combined with the current Import-Check
            // value through "|", and stores the object class ID in Import-ClassCheck.
            var checkCommand = new UpdateQueryCommand(
                ID,
                @"[Import-Check],[Import-ClassCheck]",
                (int) ImportCheck.MultipleCrossReference +
                "|[Import-Check] as error" +
                ", '" + objectClass.ID +
                "' as classCheck",
                checkWhere.ToString(),
                UpdateQueryCommand.UniqueError.Check,
                SchemaManager) {ForceRecompile = true};

            return AddToQueue(commandQueue, checkCommand);
        }

        /// <summary>
        /// Uses the same count as the uniqueness check, but flags rows with the Delete action when
        /// the total drops below 1. For example, 0 inserts, 1 delete and 1 existing row give 0.
        /// </summary>
        private CommandBase CheckClassMandatoryClassDelete(
            CommandBase commandQueue,
            talnerex.SPS.DataLayer.Schema.Internal.ObjectClass objectClass)
        {
            var checkWhere = new StringBuilder();
            checkWhere.AppendFormat(
                @"([import-action] = {3}) and 
(SubQuery([{0}] AS CR, COUNT(CR.*), CR.=staging.=[{1}] = base.=staging.=[{1}] and CR.[import-action] = {2}) -
 SubQuery([{0}] AS CR, COUNT(CR.*), CR.=production.=[{6}] = base.=staging.=[{1}].=[Staging-CR].=production
 and CR.[import-action] = {3}) +
 SubQuery([{4}-CR-{5}] AS CR, COUNT(CR.=production.=Related{7}.*), CR.staging = base.=staging.=[{1}] and CR.[import-action] = {8})) < 1",
                Name,
                TypeContainer.StagingObjectType.GetUsedInTypeColumnName(stagingClass.StagingObjectClass),
                (int) ImportAction.Insert,
                (int) ImportAction.Delete,
                TypeContainer.Prefix,
                TypeContainer.ProductionName,
                TypeContainer.ProductionObjectType.GetUsedInTypeColumnName(ProductionClass),
                ProductionName,
                (int) ImportAction.Update
            );

            var checkCommand = new UpdateQueryCommand(
                ID,
                @"[Import-Check],[Import-ClassCheck]",
                (int) ImportCheck.MultipleCrossReference +
                "|[Import-Check] as error" +
                ", '" + objectClass.ID +
                "' as classCheck",
                checkWhere.ToString(),
                UpdateQueryCommand.UniqueError.Check,
                SchemaManager) {ForceRecompile = true};

            return AddToQueue(commandQueue, checkCommand);
        }
    }
}
