/*
 * Models one class inside a staging type. It resolves the staging and production schema classes by
 * name, then sorts the staging class's attributes by their staging meta value into plain
 * attributes, relations with their cross references, or a class cross reference. SetIgnoreInfo
 * works out shared insert/update mandatory flags and passes them to every attribute and relation.
 * BuildImport then appends ASQL insert, update and delete commands to a command queue, driven by
 * the import action, the ignore flags and whether a class cross reference exists and is registered
 * in the container. The DeleteStagingClass overloads remove this class, its cross references and
 * its relation classes from a schema builder or a schema manager.
 */
using System;
using System.Linq;
using System.Text;
using SequentialGuid;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Staging.Collections;

namespace talnerex.SPS.DataLayer.Staging
{
	/// <summary>
	/// Represents a class of a staging-type
	/// </summary>
	public class StagingClass : StagingBase
	{
		/// <summary>
		/// Holds one StagingAttribute per attribute whose staging meta value is "production".
		/// </summary>
		private StagingAttributeCollection _attributes;
		private StagingRelationCollection _relations;
		/// <summary>
		/// Stays null unless an attribute is marked "crossreference" while Container is set and
		/// Cardinality is nonzero. BuildImport, Delete and InsertMissingMandatoryClass branch on
		/// whether it is null.
		/// </summary>
		private CrossReference _classCrossReference;
		/// <summary>
		/// Gets one RelationCrossReference for each relation added to _relations, in the same
		/// order.
		/// </summary>
		private CrossReferenceCollection _relationCrossReferences;

		/// <summary>
		/// Returns true as soon as one class in the collection carries the flag for its ID. An
		/// empty collection yields false.
		/// </summary>
		internal static bool ContainsFlag(ImportFlag flag, SchemaClassTable<ObjectClass> collection, ImportFlagManager flagManager)
		{
			return collection.Any(member => flagManager.ClassHasFlag(member.ID, flag));
		}

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="StagingClass"/> class.
		/// </summary>
		/// <param name="prefix">The prefix.</param>
		/// <param name="name">The name.</param>
		/// <param name="productionName">Name of the production.</param>
		/// <param name="container">The container.</param>
		/// <exception cref="SPSSchemaBuilderException"></exception>
		internal StagingClass(string prefix, string name, string productionName, StagingType container)
			: base(prefix, container)
		{
			// Both names must resolve before FillCollections runs, because it reads
			// StagingObjectClass and, through Cardinality, ProductionObjectClass.
			if (!SchemaManager.ContainsClass(name))
			{
				throw new SPSSchemaBuilderException(typeof(StagingClass), "ClassWithNameNotFound", name);
			}
			StagingSchemaPublicClass = SchemaManager.GetClass(name);

			if (!SchemaManager.ContainsClass(productionName))
			{
				throw new SPSSchemaBuilderException(typeof(StagingClass), "ClassWithNameNotFound", productionName);
			}

			ProductionSchemaPublicClass = SchemaManager.GetClass(productionName);

			FillCollections();
		}

		#endregion Constructor

		#region Public and internal methods

		/// <summary>
		/// Fills the collections.
		/// </summary>
		/// <exception cref="SPSSchemaBuilderException">
		/// </exception>
		private void FillCollections()
		{
			// Every collection is recreated here, so the result holds only what this pass finds.
			_attributes = new StagingAttributeCollection();
			_relations = new StagingRelationCollection(Container);
			_classCrossReference = null;
			_relationCrossReferences = new Collections.CrossReferenceCollection(Container);

			foreach (var objectClassAttribute in StagingObjectClass.AttributeTable)
			{
				// Attributes without the staging-type meta key are skipped. A meta value that
				// matches none of the cases below is ignored as well.
				if (!objectClassAttribute.MetaInfo.ContainsKey(StagingSchemaClass.StagingAttributeType))
				{
					continue;
				}

				// Value wins. CustomValue is used only when Value is null.
				switch (objectClassAttribute.MetaInfo[StagingSchemaClass.StagingAttributeType].Value ?? objectClassAttribute.MetaInfo[StagingSchemaClass.StagingAttributeType].CustomValue)
				{
					#region Default Attributes
					case "production":
						var stagingAttribute = new StagingAttribute(Prefix, objectClassAttribute.Name, this);
						_attributes.Add(stagingAttribute);
						break;
					#endregion Default Attributes

					#region relation
					case "relation":
						var stagingRelation = new StagingRelation(Prefix, ProductionName, objectClassAttribute.Name, this, Container);
						_relations.Add(stagingRelation);
						CrossReference relationCrossReference = new RelationCrossReference(stagingRelation, Container);
						_relationCrossReferences.Add(relationCrossReference);
						break;
					#endregion relation

					#region crossreference
					case "crossreference":
						// A zero cardinality or a missing container leaves the class without a
						// cross reference. If several attributes are marked this way, each creates
						// a new instance, so the last one is kept.
						if ((Container != null && Cardinality != 0))
						{
							_classCrossReference = new ClassCrossReference(this, Container);
						}
						break;
					#endregion crossreference
				}//end switch
			}//end for
		}

		internal void SetIgnoreInfo(ImportFlagManager flagManager)
		{
			// Collects the staging attribute of each plain attribute and the base attribute of
			// each relation, so the flag checks below cover all of them.
			var attrCol = new SchemaClassTable<ObjectAttribute>(null, false);
			foreach (StagingAttribute attr in _attributes) attrCol.Add(attr.StagingObjectAttribute);

			var classTable = new SchemaClassTable<ObjectClass>(null, true);
			foreach (StagingRelation rs in _relations)
			{
				classTable.Add(rs.StagingObjectClass);
				attrCol.Add(rs.StagingBaseObjectAttribute);
			}

			// One flagged member is enough to mark the whole class. Example: if a single relation
			// class carries ImportOnInsert, insertMandatory is true for every attribute and
			// relation below.
			var insertMandatory = ContainsFlag(ImportFlag.ImportOnInsert, classTable, flagManager) ||
				StagingAttribute.ContainsFlag(ImportFlag.ImportOnInsert, attrCol, flagManager);

			var updateMandatory = ContainsFlag(ImportFlag.ImportOnUpdate, classTable, flagManager) ||
				StagingAttribute.ContainsFlag(ImportFlag.ImportOnUpdate, attrCol, flagManager);

			// Every attribute and every relation receives the same pair of values.
			foreach (StagingAttribute attr in _attributes) attr.SetIgnoreInfo(insertMandatory, updateMandatory, flagManager);

			foreach (StagingRelation rs in _relations)
			{
				rs.SetIgnoreInfo(insertMandatory, updateMandatory, flagManager);
			}
		}

		/// <summary>
		/// Each step takes the queue returned by the previous one, so commands are appended in the
		/// order of the code: class insert, mandatory insert, update, relation commands, delete.
		/// </summary>
		internal CommandBase BuildImport(CommandBase commandQueue, ImportAction action)
		{
			if (!IgnoreOnInsert)
			{
				// A type-based insert runs when no class cross reference is registered in the
				// container and the action is Insert. Otherwise, a class with a cross reference
				// takes the cross-reference path for Insert and Update. This includes an Insert
				// while the container ignores inserts, which InsertCrBased then drops.
				if ((_classCrossReference == null || !Container.ClassCrossReferences.Contains(_classCrossReference.Name)) && !Container.IgnoreOnInsert && (action == ImportAction.Insert))
				{
					commandQueue = InsertTypeBased(commandQueue);
				}
				else if (_classCrossReference != null && action != ImportAction.Delete)
				{
					commandQueue = InsertCrBased(commandQueue, action);
				}

				// Runs after the regular insert so that mandatory classes missing from the staging
				// data still get a row.
				if (action == ImportAction.Insert)
				{
					commandQueue = InsertMissingMandatoryClass(commandQueue);
				}
			}

			// An update requires that neither this class nor the container ignores updates.
			if (action == ImportAction.Update && !IgnoreOnUpdate && !Container.IgnoreOnUpdate)
			{
				var colNames = new StringBuilder();
				var colValues = new StringBuilder();
				var suRoot = new StringBuilder();

				var columnBuilder = AsqlBuilder.GetColumnBuilder(this, Cardinality, Prefix);
				columnBuilder.BuildUpdateAttributesAsql(colNames, colValues, suRoot);

				// No command is built when the column builder produced no updatable column.
				if (colNames.Length != 0)
				{
					string cr = "";
					// Limits the update further to rows whose own class cross reference is marked
					// Update.
					if (_classCrossReference != null && Container.ClassCrossReferences.Contains(_classCrossReference.Name))
					{
						cr = " AND [" + Prefix + "-Production-CR-" + ProductionName + "].={B2}[Import-Action] = " + ((int)ImportAction.Update).ToString();
					}

					// The doubled braces become the literal label {B2}. The filter joins the type
					// cross reference on the parent column and keeps staging rows marked Update
					// inside the paging window @PagingStart < Staging <= @PagingEnd. It then adds
					// the cross-reference filter and the condition from the column builder.
					var root = String.Format("JOIN([{0}],L.[{1}]=R.[Production])\r\n[={{B2}}[Import-Action] = {2} AND [Staging] > @PagingStart AND [Staging] <= @PagingEnd]{3}\r\n AND ({4})", Container.TypeCrossReference.Name, ProductionUsedInTypeColumnName, ((int)ImportAction.Update).ToString(), cr, suRoot);

					var command = new UpdateQueryCommand(ProductionID, colNames.ToString(), colValues.ToString(), root, UpdateQueryCommand.UniqueError.NotCheck, SchemaManager);

					commandQueue = AddToQueue(commandQueue, command);

					// After updating, rows whose class cross reference is marked Delete are
					// removed through Delete.
					if (_classCrossReference != null && Container.ClassCrossReferences.Contains(_classCrossReference.Name))
					{
						commandQueue = Delete(commandQueue);
					}
				}
			}

			foreach (StagingRelation relation in _relations)
			{
				// Without a class cross reference, relations follow the type-based path. On
				// Update, a relation with a virtual production attribute is first inserted, and
				// each updatable relation then gets DeleteTypeBased.
				if (_classCrossReference == null)
				{
					if (action == ImportAction.Insert && !Container.IgnoreOnInsert)
					{
						commandQueue = relation.InsertTypeBased(commandQueue);
					}
					if (action == ImportAction.Update && !relation.IgnoreOnUpdate && !IgnoreOnUpdate && !Container.IgnoreOnUpdate)
					{
						if (relation.ProductionObjectAttribute.IsVirtual)
						{
							commandQueue = relation.InsertTypeBased(commandQueue);
						}
						commandQueue = relation.DeleteTypeBased(commandQueue);
					}
				}
				else if (_classCrossReference != null)
				{
					// With a class cross reference, relations get a cross-reference insert for
					// every action. A delete follows unless the relation ignores updates.
					commandQueue = relation.InsertCrBased(commandQueue);
					if (!relation.IgnoreOnUpdate)
					{
						commandQueue = relation.DeleteCrBased(commandQueue);
					}
				}
			}

			// The delete comes last, after the relation commands for the same action.
			if (action == ImportAction.Delete)
			{
				commandQueue = Delete(commandQueue);
			}

			return commandQueue;
		}

		private CommandBase Delete(CommandBase commandQueue)
		{
			// The first command deletes production rows whose container cross reference row is
			// marked Delete within the paging window.
			CommandBase newCommandQeue = AddToQueue(commandQueue, new DeleteQueryCommand(ProductionID,
				" " + ProductionTypeASQL + ".=[" + Prefix + "-Production-CR-" + Container.ProductionName + "][=[Import-Action] = "
				+ ((int)ImportAction.Delete).ToString() + " AND [Staging] > @PagingStart AND [Staging] <= @PagingEnd]", Container.SchemaManager));

			// For a nonzero cardinality, a second command removes rows whose own class cross
			// reference is marked Delete while the container's is marked Update.
			if (((int)Cardinality) != 0 && !IgnoreOnUpdate && !Container.IgnoreOnUpdate)
			{
				newCommandQeue = AddToQueue(newCommandQeue, new DeleteQueryCommand(ProductionID,
					"([" + Prefix + "-Production-CR-" + ProductionName + "].=[Import-Action] = " + ((int)ImportAction.Delete).ToString() + " AND \r\n\t\t\t\t\t"
					+ ProductionTypeASQL + ".=[" + Prefix + "-Production-CR-" + Container.ProductionName + "][=[Import-Action] = "
					+ ((int)ImportAction.Update).ToString() + " AND\r\n\t\t\t\t\t[Staging] > @PagingStart AND [Staging] <= @PagingEnd])", Container.SchemaManager));
			}

			return newCommandQeue;
		}

		private CommandBase InsertTypeBased(CommandBase commandQueue)
		{
			// SimpleCustomTypeClass classes get no insert command here.
			if (ProductionObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
			{
				return commandQueue;
			}

			StringBuilder colNames = new StringBuilder();
			StringBuilder colValues = new StringBuilder();
			colNames.Append(ProductionUsedInTypeColumnName);
			// The doubled braces become the literal label {J0}, matching the root expression
			// below. The parent column is filled from the Import-NewID of the type cross reference
			// row joined on the staging ID.
			colValues.AppendFormat(@"JOIN([{0}], L.[Expression-ObjectId]=R.[Staging]).={{J0}}[Import-NewID] as p0", Container.TypeCrossReference.Name);

			var columnBuilder = AsqlBuilder.GetColumnBuilder(this, Cardinality, Prefix);
			columnBuilder.BuildCommonClassAsqlAttributes(colNames, colValues);
			columnBuilder.BuildAttributesAsql(colNames, colValues, ImportAction.Insert);

			// Reads the type cross reference rows marked Insert in the paging window and writes
			// into this class's production class.
			return AddToQueue(commandQueue, new InsertQueryCommand(ProductionID,
				colNames.ToString(),
				false,
				ID,
				colValues.ToString(),
				"JOIN([" + Container.TypeCrossReference.Name + "], L.[Expression-ObjectId]=R.[Staging])[={J0}[Import-Action] = " + ((int)ImportAction.Insert).ToString() + " AND [Staging] > @PagingStart AND [Staging] <= @PagingEnd]",
				 Container.SchemaManager));
		}

		private CommandBase InsertMissingMandatoryClass(CommandBase commandQueue)
		{
			if (ProductionObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
			{
				return commandQueue;
			}

			// IsMandatory is true for every cardinality except ZeroOrOne and ZeroOrMany. The row
			// inserted here carries only the parent link and the common class columns.
			if (IsMandatory)
			{
				StringBuilder colNames = new StringBuilder();
				StringBuilder colValues = new StringBuilder();

				colNames.Append(ProductionUsedInTypeColumnName);
				colValues.Append("[Import-NewID]");

				string root;
				// With a registered cross reference, a type qualifies when it has no staging row
				// of this class, or none whose cross reference is marked Insert. Without one, only
				// the first condition applies.
				if (_classCrossReference != null && Container.ClassCrossReferences.Contains(_classCrossReference.Name))
				{
					root = String.Format("[Import-Action] = {0} AND [Staging] > @PagingStart AND [Staging] <= @PagingEnd AND \r\n(NOT EXISTS(SUBQUERY([{1}] AS IDC, IDC.[{2}], IDC.[{2}] = base.Staging)) OR\r\nNOT EXISTS(SUBQUERY([{1}] AS IDC, IDC.[{2}], IDC.[{2}] = base.Staging AND IDC.=[Staging-CR].=[Import-Action] = {0})))", ((int)ImportAction.Insert).ToString(), Name,StagingUsedInTypeColumnName);
				}
				else
				{
					root = String.Format("[Import-Action] = {0} AND [Staging] > @PagingStart AND [Staging] <= @PagingEnd AND\r\nNOT EXISTS(SUBQUERY([{1}] AS IDC, IDC.[{2}], IDC.[{2}] = base.Staging))", ((int)ImportAction.Insert).ToString(), Name,StagingUsedInTypeColumnName);
				}

				var columnBuilder = AsqlBuilder.GetColumnBuilder(this, Cardinality, Prefix);
				columnBuilder.BuildCommonClassAsqlAttributes(colNames, colValues);

				var command = new InsertQueryCommand(
					ProductionID,
					colNames.ToString(),
					false,
					SchemaManager.GetClass(Container.Prefix + "-CR-" + Container.ProductionName).ID,
					colValues.ToString(),
					root,
					Container.SchemaManager
					);

				return AddToQueue(commandQueue, command);
			}
			return commandQueue;
		}

		private CommandBase InsertCrBased(CommandBase commandQueue, ImportAction action)
		{
			// Nothing is queued when the container ignores both inserts and updates, or when this
			// class ignores inserts.
			if ((Container.IgnoreOnInsert && Container.IgnoreOnUpdate) || IgnoreOnInsert)
				return commandQueue;

			var colNames = new StringBuilder();
			var colValues = new StringBuilder();
			colNames.AppendFormat("[{0}], ID", ProductionUsedInTypeColumnName);
			// p0 looks up the parent's new ID through the container cross reference. nid takes
			// this row's new ID from the class's own cross reference. Both lookups skip rows whose
			// Import-Action equals the enum's default value.
			colValues.AppendFormat("SubQuery([{0}-CR-{1}] as ST, ST.[Import-NewID], ST.Staging = base.[{2}] and ST.[Import-Action] <> {3}) as p0,\r\n\t\t\t\tSubQuery([{0}-CR-{4}] as ST, ST.[Import-NewID], ST.Staging=base.ID and ST.[Import-Action] <> {3}) as nid",
				Container.Prefix, Container.ProductionName, StagingUsedInTypeColumnName, ((int)default(ImportAction)).ToString(), ProductionName);
					
			var columnBuilder = AsqlBuilder.GetColumnBuilder(this, Cardinality, Prefix);
			columnBuilder.BuildCommonClassAsqlAttributes(colNames, colValues);
			columnBuilder.BuildAttributesAsql(colNames, colValues, ImportAction.Insert);

			// The base filter keeps staging rows whose class cross reference is marked Insert. The
			// branches below add the condition on the parent type's action.
			var subQuery = "IDC.=[Staging-CR].=[Import-Action] = " + ((int)ImportAction.Insert).ToString();

			// On Update, rows are inserted only under parent types marked Update. On Insert, only
			// under parent types marked Insert. BuildImport never passes Delete here.
			if (action == ImportAction.Update)
			{
				if (Container.IgnoreOnUpdate || IgnoreOnUpdate)
				{
					return commandQueue;
				}
				subQuery += " AND IDC.={B1}JOIN([" + Container.TypeCrossReference.Name + "], L.[Expression-ObjectId]=R.[Staging])[={B2}[Import-Action] = " + ((int)ImportAction.Update).ToString() + " AND [Staging] > @PagingStart AND [Staging] <= @PagingEnd]";
			}

			if (action == ImportAction.Insert)
			{
				if (Container.IgnoreOnInsert)
				{
					return commandQueue;
				}
				subQuery += " AND IDC.={B1}JOIN([" + Container.TypeCrossReference.Name + "], L.[Expression-ObjectId]=R.[Staging])[={B2}([Import-Action] = " + ((int)ImportAction.Insert).ToString() + ")  AND [Staging] > @PagingStart AND [Staging] <= @PagingEnd]";
			}

			var command = new InsertQueryCommand(ProductionID,
				colNames.ToString(),
				false,
				ID,
				colValues.ToString(), 
				"ID IN SUBQUERY([" + Name + "] AS IDC, IDC.ID, " + subQuery + ")",
				Container.SchemaManager);

			return AddToQueue(commandQueue, command);
		}

		internal void DeleteStagingClass(SchemaBuilder builder, SchemaBuilderSchemaClass schemaBuilderSchemaClass)
		{
			var schemaBuilderObjectClass = new SchemaBuilderObjectClass(schemaBuilderSchemaClass);

			// The lookup in builder.Classes must happen before RemoveOnlyFromCollection drops the
			// entry by the same ID. The same order is kept for each cross reference and relation
			// below.
			schemaBuilderObjectClass.RemoveSPSClass(builder.Classes[ID]);
			builder.Classes.RemoveOnlyFromCollection(ID);
			

			DeleteClassCrossReference(builder, schemaBuilderSchemaClass);

			foreach (CrossReference relationCrossReference in _relationCrossReferences)
			{
				schemaBuilderObjectClass.RemoveSPSClass(builder.Classes[relationCrossReference.ID]);
				builder.Classes.RemoveOnlyFromCollection(relationCrossReference.ID);
			}

			foreach (StagingRelation relation in _relations)
			{
				schemaBuilderObjectClass.RemoveSPSClass(builder.Classes[relation.ID]);
				builder.Classes.RemoveOnlyFromCollection(relation.ID);
			}
		}

		internal void DeleteStagingClass(SchemaManager manager, SchemaBuilderSchemaClass schemaBuilderSchemaClass)
		{
			var schemaBuilderObjectClass = new SchemaBuilderObjectClass(schemaBuilderSchemaClass);

			// Removes the same set of classes as the builder overload, but looks each one up
			// through the manager and only calls RemoveClass.
			schemaBuilderObjectClass.RemoveClass(manager.GetClass(ID));

			DeleteClassCrossReference(manager, schemaBuilderSchemaClass);

			foreach (CrossReference relationCrossReference in _relationCrossReferences)
			{
				schemaBuilderObjectClass.RemoveClass(manager.GetClass(relationCrossReference.ID));
			}

			foreach (StagingRelation relation in _relations)
			{
				schemaBuilderObjectClass.RemoveClass(manager.GetClass(relation.ID));
			}
		}

		internal void DeleteClassCrossReference(SchemaBuilder builder, SchemaBuilderSchemaClass schemaBuilderSchemaClass)
		{
			var schemaBuilderObjectClass = new SchemaBuilderObjectClass(schemaBuilderSchemaClass);

			// Does nothing when the class has no cross reference.
			if (_classCrossReference != null)
			{
				schemaBuilderObjectClass.RemoveSPSClass(builder.Classes[_classCrossReference.ID]);
				builder.Classes.RemoveOnlyFromCollection(_classCrossReference.ID);
			}
		}

		internal void DeleteClassCrossReference(SchemaManager manager, SchemaBuilderSchemaClass schemaBuilderSchemaClass)
		{
			var schemaBuilderObjectClass = new SchemaBuilderObjectClass(schemaBuilderSchemaClass);

			// Does nothing when the class has no cross reference.
			if (_classCrossReference != null)
			{
				schemaBuilderObjectClass.RemoveClass(manager.GetClass(_classCrossReference.ID));
			}
		}
		#endregion Public and internal methods

		#region Properties

		public StagingRelationCollection Relations { get { return _relations; } }
		public StagingAttributeCollection Attributes { get { return _attributes; } }
		internal CrossReference ClassCrossReference { get { return _classCrossReference; } }
		internal CrossReferenceCollection RelationCrossReferences { get { return _relationCrossReferences; } }

		public Cardinality Cardinality
		{
			// Recomputed on each access from the container's production object type.
			get { return Container.ProductionObjectType.GetCardinality(ProductionObjectClass); }
		}

		public bool IsMandatory
		{
			get
			{
				if (Cardinality == Cardinality.ZeroOrOne || Cardinality == Cardinality.ZeroOrMany)
					return false;

				return true;
			}
		}

		internal ObjectClass ProductionObjectClass
		{
			// The as cast yields null when the resolved class is not an ObjectClass.
			get { return ProductionSchemaPublicClass as ObjectClass; }
		}

		internal ObjectClass StagingObjectClass
		{
			get { return StagingSchemaPublicClass as ObjectClass; }
		}

		internal override bool HasMetaInfoFlag(ImportFlag flag, ImportFlagManager flagManager)
		{
			return flagManager.ClassHasFlag(ID, flag);
		}

		#endregion Properties
	}
}
