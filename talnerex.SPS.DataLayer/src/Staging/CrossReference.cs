using System;
using System.Data;
using System.Collections.Specialized;
using System.Text;
using System.Xml.Schema;
using System.Globalization;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Query;
using AttributeRelationRole = talnerex.SPS.DataLayer.Schema.AttributeRelationRole;

namespace talnerex.SPS.DataLayer.Staging
{
    /// <summary>
    /// Type cross reference. Represents a type reference in 
    /// <see cref="StagingType.CrossReference"/>.
    /// </summary>
    /// <seealso cref="StagingType"/>
    public abstract class CrossReference
    {
        private readonly string _prefix;
        private readonly SchemaManager _schemaManager;
        private readonly ObjectClass _productionClass;

        /// <summary>
        /// Gets a value indicating weither a Type or a Class is referenced.
        /// </summary>
        public abstract CrossReferenceType Referenced { get; }


        /// <summary>
        /// Gets or sets the name of the staging class.
        /// </summary>
        /// <value>The name of the staging class.</value>
        public string StagingName {get; set;}

        /// <summary>
        /// Gets or sets the name of the production class.
        /// </summary>
        /// <value>The name of the production class.</value>
		public string ProductionName {get; internal set;}

        /// <summary>
        /// Gets the stagings id.
        /// </summary>
        public Guid StagingID {get; internal set;}

        /// <summary>
        /// Gets the Production id.
        /// </summary>
		public Guid ProductionID {get; internal set;}

        /// <summary>
        /// Gets the display name of this <see cref="CrossReference"/> instance
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the id of this <see cref="CrossReference"/> instance
        /// </summary>
        public Guid ID { get; internal set; }

        /// <summary>
        /// Gets the parameters of this <see cref="CrossReference"/> instance
        /// </summary>
        public AsqlParameterCollection Parameters { get; private set; }

        /// <summary>
        /// Both named classes must exist in the base schema, otherwise the constructor throws
        /// before any field is assigned; the class IDs are resolved once here and cached.
        /// </summary>
        internal CrossReference(string prefix, string stagingName, string productionName, StagingType typeContainer)
        {
            StagingName = stagingName;
            ProductionName = productionName;
            _schemaManager = SPSDataEngine.Instance().BaseSchemaManager;

            // check for existance of the referenced classes
            if (!_schemaManager.ContainsClass(StagingName))
            {
                throw new SPSSchemaBuilderException(typeof(CrossReference), "StagingClassWithNameNotFound", StagingName);
            }
            if (!_schemaManager.ContainsClass(ProductionName))
            {
                throw new SPSSchemaBuilderException(typeof(CrossReference), "ProductionClassWithNameNotFound", ProductionName);
            }

            _productionClass = _schemaManager.GetClass(ProductionName);
            this.StagingID = _schemaManager.GetClass(StagingName).ID;
            this.ProductionID = _productionClass.ID;
            this.TypeContainer = typeContainer;
            _prefix = prefix;
            Parameters = new AsqlParameterCollection();
        }
		
        /// <summary>
        /// Matches and inserts data from the staging tables into the cross reference table.
        /// </summary>
        /// <param name="where">An additional where condition when selecting from the staging table.</param>
        /// <param name="additionalColumnsTarget">An additional list of columns in the cross reference database table.</param>
        /// <param name="additionalColumnsSource">An additional list of columns returned by the staging sql query.</param>
        public abstract void InsertMatch(string where, string additionalColumnsTarget, string additionalColumnsSource);

        /// <summary>
        /// Matches and deletes data in the cross reference table.
        /// </summary>
        /// <param name="where">An additional where condition when selecting from the cross reference table to delete.</param>
        /// <param name="additionalColumnsTarget">An additional list of columns in the cross reference database table.</param>
        /// <param name="additionalColumnsSource">An additional list of columns returned by the staging sql query.</param>
        public abstract void DeleteMatch(string where, string additionalColumnsTarget, string additionalColumnsSource);

        /// <summary>
        /// Matches production and staging records contained in the cross reference table.
        /// </summary>
        /// <param name="where">An additional where condition restricting the cross reference table query.</param>
        /// <param name="additionalColumnsTarget">An Additional list of columns in the cross reference database table.</param>
        /// <param name="additionalColumnsSource">An additional list of columns returned by the source query.</param>
        public void Match(string where, string additionalColumnsTarget, string additionalColumnsSource)
        {
            string columnsTarget = "Staging, Production";
            if (!string.IsNullOrEmpty(additionalColumnsTarget))
                columnsTarget = columnsTarget + ", " + additionalColumnsTarget;

            string columnsSource = "Staging.ID as StagingID, Production.ID as ProductionID";
            if (!string.IsNullOrEmpty(additionalColumnsSource))
                columnsSource = columnsSource + ", " + additionalColumnsSource;

            // The source joins the staging and the production class under the aliases Staging and
            // Production, and the default source columns depend on those aliases. Any additional
            // source columns and the where condition must use the same aliases.
            InsertQueryCommand matchCommand = new InsertQueryCommand(
                this.ID,
                columnsTarget,
                "[" + StagingName + "] as Staging, [" + ProductionName + "]" +
                " as Production", true,
                columnsSource,
                where,
                this.SchemaManager);

            // Parameters added to this instance are merged into every match command, so a where
            // condition can refer to them by name.
            matchCommand.AsqlParameters.Merge(Parameters);

            try
            {
                // Insert and commit run in a single transaction. On any failure it is rolled back
                // and the exception rethrown, so a failed match leaves no partial rows in the
                // cross reference table.
                matchCommand.BeginTransaction(IsolationLevel.ReadCommitted, null, StagingType.CommandTimeOut, true);
                matchCommand.Execute();
                matchCommand.CommitTransaction();
            }
            catch
            {
                matchCommand.RollBackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Resets the <see cref="ImportCheck"/> flag of every cross reference table row to <see cref="ImportCheck.NoError"/>.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <returns>a <see cref="CommandBase"/> object</returns>
        internal CommandBase Reset(CommandBase commandQueue)
        {
            // All four import columns are cleared in one statement: the check goes back to
            // Success, the class check and new IDs become null, and the helper becomes 0. The
            // later checks OR their error bits into Import-Check, so this reset has to be queued
            // before them.
            UpdateQueryCommand resetCommand = new UpdateQueryCommand(
                this.ID,
                "[Import-Check],[Import-ClassCheck],[Import-NewID],[Import-Helper]",
                ((int) ImportCheck.NoError).ToString(CultureInfo.InvariantCulture) + " as error, null as classCheck, null as NewIDs, 0 as helper",
                string.Empty,
                UpdateQueryCommand.UniqueError.Check,
                SchemaManager);
            return AddToQueue(commandQueue, resetCommand);
        }

        /// <summary>
        /// Creates a <see cref="CommandBase"/>Invokes the check with 
        /// the help of a <see cref="CommandBase"/> holding an update query for each check.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <returns>a <see cref="CommandBase"/> object</returns>
        internal virtual CommandBase CheckSchema(CommandBase commandQueue)
        {
            // Staging uniqueness is queued before production uniqueness. Both OR the same error
            // bit, so a row that fails either check is flagged once.
            commandQueue = CheckCrossReferenceStagingUniqueness(commandQueue);
            commandQueue = CheckCrossReferenceProductionUniqueness(commandQueue);
            return commandQueue;
        }

        /// <summary>
        /// Creates a <see cref="CommandBase"/> to prepare the cross reference table for insert action. Thereby the new keys are generated.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <returns>a <see cref="CommandBase"/> object</returns>
        internal virtual CommandBase PrepareInsert(CommandBase commandQueue)
        {
            // Only rows whose action is Insert get a new database generated key. The rows keep it
            // until UpdateNewID overwrites Import-NewID.
            UpdateQueryCommand updateNewIds = new UpdateQueryCommand(
                this.ID,
                "[Import-NewID]",
                "NewID() as NewIDs",
                "[Import-Action] = " + ((int) ImportAction.Insert).ToString(CultureInfo.InvariantCulture),
                UpdateQueryCommand.UniqueError.Check,
                SchemaManager);

            return AddToQueue(commandQueue, updateNewIds);
        }

        /// <summary>
        /// Creates a <see cref="CommandBase"/> Updates the cross reference table with the new keys generated by <see cref="PrepareInsert"/> are to be generated.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <returns>a <see cref="CommandBase"/> object</returns>
        internal virtual CommandBase UpdateNewID(CommandBase commandQueue)
        {
            // Every row except those marked Nop gets its production key copied into Import-NewID.
            // Queued after PrepareInsert, this replaces the generated keys of insert rows too.
            UpdateQueryCommand updateNewIds = new UpdateQueryCommand(
                this.ID,
                "[Import-NewID]",
                "Production as NewIDs",
                "[Import-Action] <> " + ((int) ImportAction.Ignore).ToString(CultureInfo.InvariantCulture),
                UpdateQueryCommand.UniqueError.Check,
                SchemaManager);

            return AddToQueue(commandQueue, updateNewIds);
        }
        internal SchemaManager SchemaManager
        {
            get { return _schemaManager; }
        }

        internal ObjectClass ProductionClass
        {
            get { return _productionClass; }
        }

        internal string Prefix
        {
            get { return _prefix; }
        }

        /// <summary>
        /// noInsertAllowed becomes true when a mandatory relation or attribute has no staging
        /// source, or is ignored on insert, and has no default. A query is queued only when some
        /// staging column must be checked for nulls.
        /// </summary>
        internal CommandBase CheckMandatoryAttributes(CommandBase commandQueue, ObjectClass productionObjectClass, out bool noInsertAllowed)
        {
            noInsertAllowed = false;
            StringCollection mandatoryAttributes = new StringCollection();
            StringCollection mandatoryNewAttributes = new StringCollection();

            // The staging class is looked up by the type prefix, a hyphen and the production class
            // name. For example, prefix "ST" and class "Order" give "ST-Order".
            StagingClass correspondingStagingClass =
                TypeContainer.Classes[TypeContainer.Prefix + "-" + productionObjectClass.Name];

            // Class is not mapped
            if (correspondingStagingClass == null || (correspondingStagingClass.IgnoreOnInsert && correspondingStagingClass.IgnoreOnUpdate))
                return commandQueue;

            foreach (ObjectAttribute oa in productionObjectClass.AttributeTable)
            {
                // all mandatory relations ( 1..* are not mandatory)
                if (oa.RoleInRelation != AttributeRelationRole.NoRelation &&
                    oa.IsVirtual == false &&
                    oa.AllowNull != AttributeAllowNull.AllowNull &&
                    oa.PrimaryKey == AttributePrimaryKey.NotPrimaryKey)
                {

                    // Staging relation names take the form prefix-R-class-attribute. For example,
                    // "ST-R-Order-Customer".
                    string newRelationName = this._prefix + "-R-" + productionObjectClass.Name + "-" + oa.Name;
                    // A mandatory pickup value relation that has a default value can be left out
                    // of the import.
                    if (oa.RelationOtherSide.ClassType == ObjectClassType.PickupValueClass && oa.DefaultValue != null)
                    {
                        continue;
                    }
                    if (!TypeContainer.Relations.Contains(newRelationName))
                        noInsertAllowed = true; // cannot be inserted
                    else
                    {
                        StagingRelation relation = TypeContainer.Relations[newRelationName];
                        if (relation.IgnoreOnInsert)
                            noInsertAllowed = true; // cannot be inserted
                    }
                }

                // Mandatory attributes for Insert and Update

                // skip relations, nullable attributes, primary keys and timestamps
                if (oa.RoleInRelation != AttributeRelationRole.NoRelation ||
                    oa.AllowNull == AttributeAllowNull.AllowNull ||
                    oa.PrimaryKey != AttributePrimaryKey.NotPrimaryKey ||
                    oa.IsTimeStamp == AttributeTimeStamp.TimeStamp)
                {
                    continue;
                }

                // A mandatory attribute that has no default and is absent from staging, or ignored
                // on insert, blocks inserts entirely. No per row check is built for it.
                if ((!correspondingStagingClass.Attributes.Contains(oa.Name) || correspondingStagingClass.Attributes[oa.Name].IgnoreOnInsert) && oa.DefaultValue == null)
                {
                    noInsertAllowed = true;
                }
                else if (!correspondingStagingClass.IgnoreOnInsert
                         && !TypeContainer.IgnoreOnInsert
                         && oa.DefaultValue == null)
                {
                    mandatoryAttributes.Add(oa.Name);
                }

                // An attribute is checked for update only when the class, the attribute and the
                // type all allow update and there is no default.
                if (!correspondingStagingClass.IgnoreOnUpdate
                    && correspondingStagingClass.Attributes.Contains(oa.Name)
                    && !correspondingStagingClass.Attributes[oa.Name].IgnoreOnUpdate
                    && !TypeContainer.IgnoreOnUpdate
                    && oa.DefaultValue == null)
                {
                    mandatoryNewAttributes.Add(oa.Name);
                }
            } // mandatory attributes foreach

            if (mandatoryNewAttributes.Count == 0 && mandatoryAttributes.Count == 0)
            {
                return commandQueue;
            }

            StringCollection[] arrListOfAttributes = { mandatoryAttributes, mandatoryNewAttributes };
            // Index 0 pairs the insert attribute list with Insert, and index 1 pairs the update
            // list with Update. The two arrays must stay aligned.
            ImportAction[] arrCorrespondingIA = { ImportAction.Insert, ImportAction.Update };			

            // check for insert or update
            for (int i = 0; i < 2; i++)
            {
                if (arrListOfAttributes[i].Count == 0)
                    continue;
                StringBuilder whereConditionBuilder = new StringBuilder();
                // A row is flagged when at least one staging row linked to it has a null in any
                // listed attribute. For type references the link column comes from the type;
                // otherwise it is ID.
                whereConditionBuilder.AppendFormat(
                    "([import-action] = {0}) and " +
                    "\r\n\t(SubQuery([{1}] AS STClass, COUNT(STClass.*), STClass.[{2}] = base.staging " +
                    "AND (",
                    (int)arrCorrespondingIA[i], //{0}
                    correspondingStagingClass.Name, //{1}
                    GetStagingClassAttributeToCrossReference(correspondingStagingClass.Name) //{2}
                );

                BuildManadatoryAttributeWhere(arrListOfAttributes[i], whereConditionBuilder);

                whereConditionBuilder.Append(")) > 0)");
                UpdateQueryCommand checkMandatoryAttributesQuery =
                    new UpdateQueryCommand(
                    this.ID,
                    "[Import-Check],[Import-ClassCheck]",
                        ((int) ImportCheck.InsertMandatoryAttributeNotSet).ToString(CultureInfo.InvariantCulture) + "|[Import-Check] as error, '"
                        + correspondingStagingClass.ProductionID.ToString() + "' as classCheck",
                    whereConditionBuilder.ToString(),
                    UpdateQueryCommand.UniqueError.Check,
                    SchemaManager);
                commandQueue = AddToQueue(commandQueue,
                                          checkMandatoryAttributesQuery);
            }
            return commandQueue;
        }

        private string GetStagingClassAttributeToCrossReference(string className)
        {
            if (Referenced == CrossReferenceType.Type)
                return TypeContainer.StagingObjectType.GetUsedInTypeColumnName(className);
            return "ID";
        }

        /// <summary>
        /// Joins the attributes with OR, so for [A, B] this appends " STClass.[A] IS NULL  OR
        /// STClass.[B] IS NULL ". An empty list appends nothing; callers skip empty lists.
        /// </summary>
        private void BuildManadatoryAttributeWhere(StringCollection attributes, StringBuilder whereConditionBuilder)
        {
            bool firstPass = true;
            foreach (string attributeName in attributes)
            {
                if (!firstPass)
                {
                    whereConditionBuilder.Append(" OR ");
                }
                else
                {
                    firstPass = false;
                }
                whereConditionBuilder.AppendFormat(
                    " STClass.[{0}] IS NULL ", attributeName);
            }
        }

        /// <summary>
        /// checks to determine if a unique staging row exists for this cross reference
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <returns>a <see cref="CommandBase"/> object</returns>
        private CommandBase CheckCrossReferenceStagingUniqueness(CommandBase commandQueue)
        {
            // A row that is not Nop is flagged when its staging value does not appear exactly once
            // among the non Nop rows. Rows with a null staging value are never flagged.
            UpdateQueryCommand checkCommand = new UpdateQueryCommand(
                this.ID,
                "[Import-Check]",
                ((int)ImportCheck.IDNotUnique).ToString(CultureInfo.InvariantCulture) + "|[Import-Check] as error",
                "SubQuery([" + Name + "] AS CR, COUNT(CR.*), CR.staging = base.staging and CR.[import-action] <> " + ((int)ImportAction.Ignore).ToString(CultureInfo.InvariantCulture) + ") <> 1 and staging is not null and [import-action] <> "
                + ((int)ImportAction.Ignore).ToString(CultureInfo.InvariantCulture),
                UpdateQueryCommand.UniqueError.Check,
                SchemaManager){ForceRecompile = true};
            commandQueue = AddToQueue(commandQueue, checkCommand);
            return commandQueue;
        }

        internal virtual CommandBase CheckCrossReferenceProductionUniqueness(CommandBase commandQueue)
        {
            // This mirrors the staging check on the production column. Production values that
            // occur zero or several times among non Nop rows set the not unique bit.
            UpdateQueryCommand checkCommand = new UpdateQueryCommand(
                this.ID,
                "[Import-Check]",
                ((int)ImportCheck.IDNotUnique).ToString(CultureInfo.InvariantCulture) + "|[Import-Check] as error",
                "SubQuery([" + Name + "] AS CR, COUNT(CR.*), CR.production = base.production and CR.[import-action] <> " + ((int)ImportAction.Ignore).ToString(CultureInfo.InvariantCulture) + ") <> 1 and production is not null and [import-action] <> "
                + ((int)ImportAction.Ignore).ToString(CultureInfo.InvariantCulture),
                UpdateQueryCommand.UniqueError.Check,
                SchemaManager){ForceRecompile = true};

            return AddToQueue(commandQueue, checkCommand);
        }

        internal CommandBase CheckCrossReferenceHasInserts(CommandBase commandQueue, ImportCheck importCheck)
        {
            // Insert rows whose staging value appears in the cross reference table given by Name
            // get the supplied check bit ORed in. Nop rows are not excluded from the count.
            UpdateQueryCommand checkCommand = new UpdateQueryCommand(
                this.ID,
                "[Import-Check]",
                ((int)importCheck).ToString(CultureInfo.InvariantCulture) + "|[Import-Check] as error",
                "SubQuery([" + Name + "] AS CR, COUNT(CR.*), CR.staging = base.staging) > 0 and [import-action] = " + ((int)ImportAction.Insert).ToString(CultureInfo.InvariantCulture),
                UpdateQueryCommand.UniqueError.Check,
                SchemaManager){ForceRecompile = true};

            return AddToQueue(commandQueue, checkCommand);
        }

        /// <summary>
        /// A null queue makes the new command the head of the queue. Callers must use the returned
        /// value, because the first command starts the chain.
        /// </summary>
        internal CommandBase AddToQueue(CommandBase commandQueue, CommandBase newCommand)
        {
            if (commandQueue != null)
            {
                commandQueue.Add(newCommand);
            }
            else
            {
                commandQueue = newCommand;
            }
            return commandQueue;
        }

        internal StagingType TypeContainer { get; set; }
    }
}
