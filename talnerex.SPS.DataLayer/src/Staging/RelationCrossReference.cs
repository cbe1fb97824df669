/*
 * Builds the cross-reference for one relation attribute between staging and production data. The
 * constructor derives the cross-reference class name and resolves its schema ID. CheckSchema and
 * CheckCrossReferenceProductionUniqueness queue validation commands that write an error code into
 * [Import-Check]. DeleteMatch immediately runs an insert of (Production, StagingDeletion) pairs.
 * Each private check follows one pattern: format an ASQL where clause, narrow it with
 * AppendIgnoreConditionForRelation, wrap it in an UpdateQueryCommand and chain it onto the
 * caller's queue through AddToQueue, returning the possibly new queue head.
 */
using System;
using System.Text;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer.Staging
{
	public class RelationCrossReference : CrossReference
	{
		/// <summary>
		/// The relation whose attribute metadata (virtual flag, null rule, relation class, class
		/// and attribute names) selects which checks and queries are built.
		/// </summary>
		private readonly StagingRelation stagingRelation;

		/// <summary>
		/// The base receives "Prefix-R-Class-Attr", while Name becomes "Prefix-CR-Class-Attr"; for
		/// prefix "P", class "Order" and attribute "Customer" that is "P-CR-Order-Customer".
		/// Construction throws SPSSchemaBuilderException when the schema has no class of that name,
		/// so the ID below always comes from an existing class.
		/// </summary>
		internal RelationCrossReference(StagingRelation stagingRelation, StagingType typeContainer) :
			base(stagingRelation.Prefix, stagingRelation.Prefix + "-R-" + stagingRelation.ClassName + "-" + stagingRelation.AttributeName,
			     							stagingRelation.ProductionObjectAttribute.RelationOtherSide.Name, typeContainer)
		{
			this.stagingRelation = stagingRelation;
			this.Name = stagingRelation.Prefix + "-CR-" + this.stagingRelation.ClassName + "-" + stagingRelation.AttributeName;
			if (!this.SchemaManager.ContainsClass(this.Name))
			{
				throw new SPSSchemaBuilderException(typeof(RelationCrossReference), "CrossReferenceClassNotFound", new object[] { this.Name });
			}
			this.ID = this.SchemaManager.GetClass(this.Name).ID;
			this.TypeContainer = typeContainer;
		}

		/// <summary>
		/// The base checks are queued first. A non-virtual side gets the uniqueness check, plus the
		/// duplicate check when the attribute disallows null. A virtual side gets a check only when
		/// its relation class is unset (0) or OneToOne.
		/// </summary>
		internal override CommandBase CheckSchema(CommandBase commandQueue)
		{
			commandQueue = base.CheckSchema(commandQueue);

			StagingClass stagingBaseClass = TypeContainer.Classes[stagingRelation.StagingBaseObjectClass.Name];

			if (!stagingRelation.ProductionObjectAttribute.IsVirtual)
			{
				commandQueue =  this.CheckRelationNTo1Or0Uniqueness(commandQueue, stagingBaseClass);
				if (stagingRelation.ProductionObjectAttribute.AllowNull == AttributeAllowNull.NotAllowNull)
				{
					 commandQueue = this.CheckRelationNToOneNoNull(commandQueue, stagingBaseClass);
				}
				
			}
			else if (stagingRelation.ProductionObjectAttribute.ImplementedRelation.RelationClass == 0 ||
				         stagingRelation.ProductionObjectAttribute.ImplementedRelation.RelationClass == ObjectRelationType.OneToOne)
			{
				 commandQueue = this.CheckRelation1ToNNoDelete(commandQueue, stagingBaseClass);
			}
			return commandQueue;
		}

		internal override CommandBase CheckCrossReferenceProductionUniqueness(CommandBase commandQueue)
		{
			if (!stagingRelation.ProductionObjectAttribute.RelationAttributeOtherSide.IsVirtual)
			{
				return base.CheckCrossReferenceProductionUniqueness(commandQueue);
			}
			UpdateQueryCommand commad = null;
			// A non-virtual other side falls back to the base check above. Otherwise this flags,
			// with RelationX2OneNotSet, each row that has a production object and is not Ignore,
			// when the number of non-Ignore cross-reference rows sharing its production and
			// staging inner ID is not exactly one; zero and two are both errors.
			commad = new UpdateQueryCommand(this.ID, "[Import-Check]", ((int) ImportCheck.RelationX2OneNotSet).ToString() + "|[Import-Check] as error",

				string.Format(@"SubQuery([{0}] AS CR, COUNT(CR.*), CR.production = base.production and CR.=staging.=InnerID = base.=staging.=InnerID
				 and CR.[import-action] <> {1}) <> 1 and production is not null and [import-action] <> {1}", this.Name, ((int) ImportAction.Ignore).ToString()),
			UpdateQueryCommand.UniqueError.Check, this.SchemaManager) { ForceRecompile = true };
			 if (commad != null) return this.AddToQueue(commandQueue,commad); else return commandQueue;
		}

		public override CrossReferenceType Referenced
		{
			get { return CrossReferenceType.Relation; }
		}

		/// <summary>
		/// Passes all three arguments unchanged to Match.
		/// </summary>
		public override void InsertMatch(string where, string additionalColumnsTarget, string additionalColumnsSource)
		{
			this.Match(@where, additionalColumnsTarget, additionalColumnsSource);
		}

		public override void DeleteMatch(string where, string additionalColumnsTarget, string additionalColumnsSource)
		{
			// The target and source column lists must line up by position. A null or empty extra
			// list adds nothing; "Foo" for the target gives "Production, StagingDeletion, Foo".
			string insertColumns = "Production, StagingDeletion";
			if (additionalColumnsTarget != null && additionalColumnsTarget.Length != 0)
				insertColumns += ", " + additionalColumnsTarget;
			string insertSelect = "Production.ID as ProductionID, StagingInnerID.ID as StagingID";
			if (additionalColumnsSource != null && additionalColumnsSource.Length != 0)
				insertSelect += ", " + additionalColumnsSource;

			string insertQueryFrom;
			// The base class's Cardinality decides the path. When it is One, the staging link goes
			// through TypeContext of the staging object type and the production side through
			// Related{ClassName}; otherwise both use the attribute directly. Only rows whose
			// [Staging-CR] action is Update and that have no staging object satisfying the
			// caller's where qualify.
			if (stagingRelation.Container.Classes[stagingRelation.StagingBaseObjectClass.Name].Cardinality == Cardinality.One)
			{
				// String.Format turns the doubled braces into literal {B2}, {B3} and {B4} markers
				// in the ASQL text, while {0} to {5} are filled.
				insertQueryFrom = String.Format(@"StagingInnerID.={{B2}}TypeContext([{0}]).={{B3}}[Staging-CR].={{B4}}
Production.=[Related{1}].=[{2}].=ID = Production.ID AND
StagingInnerID.={{B2}}TypeContext([{0}]).={{B3}}[Staging-CR].={{B4}}[Import-Action] = {3}
AND NOT EXISTS(SUBQUERY([{4}] as staging, staging.ID, {5} and staging.ID = StagingInnerID.[{2}].ID))",
				                                TypeContainer.StagingObjectType.Name, stagingRelation.ClassName,
				                                stagingRelation.ProductionObjectAttribute.Name, (int) ImportAction.Update, StagingName,
				                                where);
			}
			else
			{
				insertQueryFrom = String.Format(@"StagingInnerID.={{B2}}[Staging-CR].={{B3}}
Production.=[{0}].=ID = Production.ID AND
StagingInnerID.={{B2}}[Staging-CR].={{B3}}[Import-Action] = {1}
AND NOT EXISTS(SUBQUERY([{2}] as staging, staging.ID, {3} and staging.ID = stagingInnerID.[{0}].ID))",
				                                stagingRelation.ProductionObjectAttribute.Name, (int) ImportAction.Update,
				                                StagingName, where);
			}

			InsertQueryCommand command =
				new InsertQueryCommand(
					ID,
					insertColumns,
					"[" + stagingRelation.StagingBaseObjectClass.Name + "] as stagingInnerID, [" + ProductionName + "] as Production", true,
					insertSelect,
					insertQueryFrom, SchemaManager);
			// Carries this cross-reference's Parameters into the command's ASQL parameters.
			command.AsqlParameters.Merge(Parameters);
			try
			{
				// The insert runs in its own ReadCommitted transaction with the staging command
				// timeout. On any exception it rolls back, and throw; rethrows the original
				// exception.
				command.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, null, StagingType.CommandTimeOut, true);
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
		/// Flags a row with RelationX2OneOrNullNotUnique when its staging object occurs in more
		/// than one cross-reference row for Insert or for Update, or its production object does so
		/// for Delete. For example, two rows with the same staging and action Insert give a count
		/// of 2 &gt; 1. Ignore rows are never flagged.
		/// </summary>
		private CommandBase CheckRelationNTo1Or0Uniqueness(CommandBase commandQueue, StagingClass stagingBaseClass)
		{
			StringBuilder @where = new StringBuilder();
            @where.AppendFormat(
				@"(SubQuery([{0}] AS CR, COUNT(CR.Staging.*), CR.staging = base.staging AND base.[import-action] = {1}) > 1 OR
SubQuery([{0}] AS CR, COUNT(CR.Staging.*), CR.staging = base.staging AND base.[import-action] = {2}) > 1 OR
SubQuery([{0}] AS CR, COUNT(CR.production.*), CR.production = base.production AND base.[import-action] = {3}) > 1) AND
[import-action] <> {4}", this.Name, (int)ImportAction.Insert, (int)ImportAction.Update, (int)ImportAction.Delete, (int)ImportAction.Ignore);
			AppendIgnoreConditionForRelation(@where, stagingBaseClass);
			var command = new UpdateQueryCommand(this.ID, "[Import-Check]", ((int)ImportCheck.RelationX2OneOrNullNotUnique).ToString() + "|[Import-Check] as error",
				@where.ToString(), UpdateQueryCommand.UniqueError.Check, this.SchemaManager) { ForceRecompile = true };
			commandQueue = this.AddToQueue(commandQueue, command);
			return commandQueue;
		}

		private void AppendIgnoreConditionForRelation(StringBuilder where, StagingClass stagingBaseClass)
		{
			// Slot 0 holds Insert when the relation, the base class or the type container ignores
			// inserts; slot 1 does the same for Update.
			ImportAction[] ignoreActions = new ImportAction[2];
			if ((stagingRelation.IgnoreOnInsert || stagingBaseClass.IgnoreOnInsert) || TypeContainer.IgnoreOnInsert)
			{
				ignoreActions[0] = ImportAction.Insert;
			}
			if ((stagingRelation.IgnoreOnUpdate || stagingBaseClass.IgnoreOnUpdate) || TypeContainer.IgnoreOnUpdate)
			{
				ignoreActions[1] = ImportAction.Update;
			}
			for (int i = 0; i < 2; i++)
			{
				// Each slot holding an action other than ImportAction.Ignore adds "AND count = 0".
				// That count is of base-class staging rows linked through base.staging.innerid
				// whose [Staging-CR] action equals that slot's action. As a result, rows tied to
				// an ignored action are excluded from the error.
				if (ignoreActions[i] != ImportAction.Ignore)
				{
				 where.AppendFormat(
					" AND SubQuery([{0}] AS SC, COUNT(SC.*), (", stagingBaseClass.Name
					);
				  where.AppendFormat("SC.=TypeContext([{0}]).=[Staging-CR].=[import-action] = {1}"
					, TypeContainer.StagingObjectType.Name, (int)ignoreActions[i]);
				  // A nonzero cardinality also matches the action on the direct [Staging-CR] path,
				  // in addition to the TypeContext path.
				  if (stagingBaseClass.Cardinality != 0)
				  {
					where.AppendFormat(
					" OR SC.=[Staging-CR].=[import-action] = {0}"
					, (int)ignoreActions[i]);
				  }
				  where.Append(@") AND SC.ID=base.=staging.=innerid) = 0");
				}
			}
		}


		/// <summary>
		/// Used only for attributes that disallow null. It matches the Insert and Update duplicate
		/// tests of the uniqueness check, without the Delete test, and writes the same error code.
		/// </summary>
		private CommandBase CheckRelationNToOneNoNull(CommandBase commandQueue, StagingClass stagingBaseClass)
		{
		  StringBuilder where = new StringBuilder();
			where.AppendFormat(
@"(SubQuery([{0}] AS CR, COUNT(CR.Staging.*), CR.staging = base.staging AND base.[import-action] = {1}) > 1 OR
SubQuery([{0}] AS CR, COUNT(CR.Staging.*), CR.staging = base.staging AND base.[import-action] = {2}) > 1) AND 
[import-action] <> {3}", this.Name, (int)ImportAction.Insert, (int)ImportAction.Update, (int)ImportAction.Ignore);
			AppendIgnoreConditionForRelation(where, stagingBaseClass);
			Command.UpdateQueryCommand command = new UpdateQueryCommand(this.ID, "[Import-Check]", ((int)ImportCheck.RelationX2OneOrNullNotUnique).ToString() + "|[Import-Check] as error",
				where.ToString(), UpdateQueryCommand.UniqueError.Check, this.SchemaManager) { ForceRecompile = true };
			commandQueue = this.AddToQueue(commandQueue, command);
			return commandQueue;
		}

		/// <summary>
		/// Flags, with RelatedClassNotUnique, each non-Ignore row whose production object appears
		/// in more than one cross-reference row when the row's action is Delete.
		/// </summary>
		private CommandBase CheckRelation1ToNNoDelete(CommandBase commandQueue, StagingClass stagingBaseClass)
		{
			StringBuilder where = new StringBuilder();
			where.AppendFormat(
@"SubQuery([{0}] AS CR, COUNT(CR.production.*), CR.production = base.production AND base.[import-action] = {1}) > 1 AND 
[import-action] <> {2}", this.Name, (int)ImportAction.Delete, (int)ImportAction.Ignore);
			AppendIgnoreConditionForRelation(where, stagingBaseClass);
			Command.UpdateQueryCommand command = new UpdateQueryCommand(this.ID, "[Import-Check]", ((int)ImportCheck.RelatedClassNotUnique).ToString() + "|[Import-Check] as error",
				where.ToString(), UpdateQueryCommand.UniqueError.Check, this.SchemaManager) { ForceRecompile = true };
			commandQueue = this.AddToQueue(commandQueue, command);
			return commandQueue;
		}
	}
}
