/*
 * Builds select queries that fill a DataSet with the schema metadata tables reachable from a start
 * class, then links those tables with DataRelations. PrepareLoad must run first. It reads the hide
 * mode and walks related classes recursively, adding one query per allowed class to a shared
 * select query builder. It records relations in a dictionary and tags each table with its depth.
 * Load then fills every table in one transaction and adds the recorded relations only afterwards;
 * without an outer transaction it retries on any failure. Each table gets its obsolete, hidden and
 * staging filters as a where expression.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema.Internal.Factory
{
	/// <summary>
	/// Load a part of the schema dataset.
	/// </summary>
	internal class SchemaDataSetLoader
	{
		/// <summary>
		/// Supplies the load flags (SkipLocalization, LoadObsolete, LoadStaging), the schema
		/// context and the default connector; PrepareLoad also writes its HideMode.
		/// </summary>
		private readonly SchemaManager _schemaManager;
		/// <summary>
		/// Fixed once in Init; a class missing from this list gets no table, and any relation that
		/// needs its table is skipped.
		/// </summary>
		private List<string> _classesToLoad;

		// Tables will first be added to this list and then to the dataset,
		// because if relations are added directly to the dataset ConstraintExceptions
		// can be thrown because of other unprocessed classes.
		private List<string> _alreadyAddedClasses;
		/// <summary>
		/// Collects the query of every visited class; it is taken from the start class's first
		/// table storage, so all tables are read through that one builder.
		/// </summary>
		private ISelectQueryBuilder _selectQueryBuilder;
		/// <summary>
		/// Keyed by "ClassName.AttributeName" of the side the relation is built from, so a relation
		/// reached from both ends is recorded only once.
		/// </summary>
		private Dictionary<string, DataRelation> _dataRelations;
		/// <summary>
		/// Depths are kept as strings and copied as-is into the TableDepth extended property; the
		/// keys are also the only candidates for _classesToLoad.
		/// </summary>
		private Dictionary<string, string> _tablesToLoadDepth;
		/// <summary>
		/// Set by PrepareLoad; GetModeCondition checks its attribute table, not the current class,
		/// to decide whether a mode column may be filtered on.
		/// </summary>
		private ObjectClass _startObjectClass;

		internal SchemaDataSetLoader(SchemaManager schemaManager)
		{
			_schemaManager = schemaManager;
			Init();
		}

		private void Init()
		{
			// Depth example: SchemaObjectGroup is 0, BasicSchemaObjectClass is 1 and its -CI entry
			// is 2. The -CI entries are dropped when SkipLocalization is set.
			_tablesToLoadDepth = new Dictionary<string, string>
			{
				{"BasicSchemaObjectClass", "1"},
				{"BasicSchemaObjectClass-CI", "2"},
				{"BasicSchemaObjectTypeToClass", "2"},
				{"BasicSchemaObjectType", "1"},
				{"BasicSchemaObjectType-CI", "2"},
				{"SchemaVersion", "2"},
				{"BasicSchemaAttributeClass", "2"},
				{"BasicSchemaAttributeClass-CI", "3"},
				{"BasicSchemaObjectRelation", "3"},
				{"BasicSchemaObjectRelation-CI", "4"},
				{"BasicSchemaDataAttribute", "3"},
				{"Schema-MetaInfo", "4"},
				{"BasicSchemaDataTable", "2"},
				{"SchemaDataTableRule", "4"},
				{"BasicSchemaDataConnector", "1"},
				{"BasicSchemaObjectTreeStructure", "3"},
				{"BasicSchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex", "3"},
				{"SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex", "3"},
				{"BasicSchemaDataIndex", "2"},
				{"SchemaObjectGroup", "0"},
				{"SchemaObjectGroup-CI", "1"},
				{"SchemaRelation-SchemaObjectGroup2BasicSchemaObjectClass", "2"},
				{"SchemaRelation-SchemaObjectGroup2BasicSchemaObjectType", "2"},
				{"SchemaRelation-BasicSchemaObjectType2" + SecurityConstants.SecurityTypeGroupClassName, "2"},
				{SecurityConstants.SecurityTypeGroupClassName, "1"}
			};

			// With SkipLocalization, "BasicSchemaObjectClass-CI" is removed and
			// "BasicSchemaObjectClass" is kept; otherwise every key of the depth map may be
			// loaded.
			_classesToLoad = _schemaManager.SkipLocalization
				? _tablesToLoadDepth.Keys.Where(n => !n.EndsWith("-CI")).ToList()
				: _tablesToLoadDepth.Keys.ToList();
		}

		internal DataSetMaterializer PrepareLoad(ObjectClass startObjectClass, SPSTransaction outerTransaction)
		{
			// Must be stored before the walk, because every where condition built during the walk
			// reads it.
			_startObjectClass = startObjectClass;

			// Fresh collections on each call; during the walk they stop revisits and duplicate
			// relations.
			_alreadyAddedClasses = new List<string>();
			_dataRelations = new Dictionary<string, DataRelation>();

			_selectQueryBuilder = startObjectClass.FirstTable.StoredIn.GetSelectQueryBuilder();
			// The hide mode is fixed before any query is built, because GetModeConditions reads it
			// while building each where expression.
			_schemaManager.HideMode = GetHideModeSetting(outerTransaction);

			var result = new DataSetMaterializer();

			// First build in an oritented way the database queries. After that the tabledepth is
			// set for the tables where appropiate.
			BuildRecursiveCommandForClass(startObjectClass, result);
			// Depths are tagged after the walk, once every created table exists; names whose table
			// was not created are skipped.
			AddTableDepth(result.DataSet);

			return result;
		}

		/// <summary>
		/// Reads the flag through the caller's transaction when one is given; otherwise opens a
		/// serializable transaction that is disposed as soon as the value is read.
		/// </summary>
		private bool GetHideModeSetting(SPSTransaction outerTransaction)
		{
			if (outerTransaction != null)
			{
				return GetHideModeSettingFromDB(outerTransaction);
			}

			using (
				var spsTransaction = new SPSTransaction(null,
					IsolationLevel.Serializable,
					_schemaManager.SchemaContext))
			{
				return GetHideModeSettingFromDB(spsTransaction);
			}
		}

		/// <summary>
		/// Expects the materializer returned by PrepareLoad. With an outer transaction, a failure
		/// propagates at once with no retry.
		/// </summary>
		internal DataSet Load(SPSTransaction outerTransaction, DataSetMaterializer result)
		{
			if (outerTransaction != null)
			{
				return LoadWithTransaction(outerTransaction, result);
			}

			const int maxTriesOnError = 3;

			// Retry trace: failures raise the counter to 1, 2 and 3; the fourth failure finds it
			// at 3 and is rethrown, so there are four attempts in all.
			var triesOnError = 0;
			while (true)
			{
				try
				{
					using (var spsTransaction = new SPSTransaction(null, IsolationLevel.Serializable, _schemaManager.SchemaContext))
					{
						return LoadWithTransaction(spsTransaction, result);
					}
				}
				catch
				{
					if (triesOnError < maxTriesOnError)
					{
						triesOnError++;
						// Clears rows and relations but keeps the tables and columns. The next
						// attempt refills the same tables and re-adds the relations stored in
						// _dataRelations.
						result.DataSet.Clear();
						result.DataSet.Relations.Clear();
					}
					else
					{
						// A bare throw keeps the last failure's original stack trace.
						throw;
					}
				}
			}
		}

		private DataSet LoadWithTransaction(SPSTransaction spsTransaction, DataSetMaterializer result)
		{
			// Every query of this load uses the engine's installation command timeout.
			spsTransaction.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;

			using (var selectBuilder = new SelectCommandBuilder(result, _schemaManager, spsTransaction))
			{
				// All tables are filled before any relation is added, so each relation's
				// constraints are checked against complete data.
				selectBuilder.FillDataSet(_selectQueryBuilder, RequestType.Internal);

				foreach (var dataRelation in _dataRelations.Values)
				{
					try
					{
						// Adding a DataRelation in ADO.NET normally also creates its constraints,
						// so child values with no matching parent row fail here. The wrapped
						// message names only the first parent and child columns.
						result.DataSet.Relations.Add(dataRelation);
					}
					catch (Exception ex)
					{
						throw new SPSDataEngineException(
							string.Format("Error enabling the relation between {0}:{1}", dataRelation.ParentTable,
								dataRelation.ParentColumns[0]) +
							string.Format(" and {0}:{1} (only first column is shown).", dataRelation.ChildTable, dataRelation.ChildColumns[0]), ex);
					}
				}

				// Reached only when filling and every relation succeeded.
				spsTransaction.Consistent = true;
			}

			return result.DataSet;
		}

		/// <summary>
		/// Depth-first walk over related classes. It returns at once for a class already visited or
		/// not in the load list, so each table is queried at most once.
		/// </summary>
		private void BuildRecursiveCommandForClass(ObjectClass objectClass, DataSetMaterializer materializer)
		{
			if (_alreadyAddedClasses.Contains(objectClass.Name))
			{
				return;
			}

			if (!_classesToLoad.Contains(objectClass.Name))
			{
				return;
			}

			var ownExpression = BuildExpressionQueryForSchemaObjectClass(objectClass, materializer);

			// The next line indexes the DataSet by class name, so it expects this call to have
			// created a table with that name.
			_selectQueryBuilder.ProcessExpressionQuery(ownExpression, CreateSqlQueryParameters.Enable);

			var ownTable = materializer.DataSet.Tables[objectClass.Name];
			// Tags the table with the class id, the class name and the Update access type as
			// extended properties.
			ownTable.ExtendedProperties["TableClassGuid"] = objectClass.ID.ToString();
			ownTable.ExtendedProperties["TableClassName"] = objectClass.Name;
			ownTable.ExtendedProperties["TableAccessType"] = DataItemPropertyHelper.TableType.Update.ToString();

			// The class is marked before its relations are followed, so a path leading back to it
			// stops at the first check instead of recursing forever.
			_alreadyAddedClasses.Add(objectClass.Name);

			foreach (var attribute in objectClass.RelatedAttributesTable)
			{
				var relatedTableName = attribute.BelongsToSchemaObjectClass;
				var relation = attribute.ImplementedRelation;

				// The owning class is walked first so its table exists before the relation checks
				// below; for the current class the call returns at once.
				BuildRecursiveCommandForClass(relatedTableName, materializer);

				if (relation.RelationClass != ObjectRelationType.ManyToMany)
				{
					// A virtual attribute builds the relation itself; otherwise its opposite
					// attribute does. So both ends of one relation give the same key, "C.A" for
					// attribute A of class C.
					var rightAttribute = attribute.IsVirtual ? attribute : attribute.RelationAttributeOtherSide;

					// Implemented from the rightAttribute side.
					var dataRelationName = rightAttribute.BelongsToSchemaObjectClass.Name + "." + rightAttribute.Name;

					if (_dataRelations.ContainsKey(dataRelationName))
					{
						continue;
					}

					// If table is not loaded, then do not create this relation in the dataset
					if (!materializer.DataSet.Tables.Contains(rightAttribute.BelongsToSchemaObjectClass.Name) ||
						!materializer.DataSet.Tables.Contains(rightAttribute.RelationAttributeOtherSide.BelongsToSchemaObjectClass.Name))
					{
						continue;
					}

					// The parent is the IDForVirtualRelation column in the right attribute's
					// table; the child is the column named after the opposite attribute in that
					// attribute's table.
					var parentColumn = materializer.DataSet.Tables[rightAttribute.BelongsToSchemaObjectClass.Name].Columns[rightAttribute.IDForVirtualRelation.Name];
					var childColumn = materializer.DataSet.Tables[rightAttribute.RelationAttributeOtherSide.BelongsToSchemaObjectClass.Name].Columns[rightAttribute.RelationAttributeOtherSide.Name];

					var dataRelation = new DataRelation(dataRelationName, parentColumn, childColumn);
					_dataRelations.Add(dataRelationName, dataRelation);

					continue;
				}

				// recursive call is needed for many to many relations too because the relation table
				// has to be included.
				BuildRecursiveCommandForClass(relation.RightNMAttribute.BelongsToSchemaObjectClass, materializer);

				// If table is not loaded, then do not create this relation in the dataset
				if (!materializer.DataSet.Tables.Contains(relation.RightNMAttribute.BelongsToSchemaObjectClass.Name))
				{
					continue;
				}

				// Many-to-many relations are keyed by the attribute itself, so its left and right
				// ends are stored as separate relations to the link table.
				var dataRelations = attribute.BelongsToSchemaObjectClass.Name + "." + attribute.Name;

				if (_dataRelations.ContainsKey(dataRelations))
				{
					continue;
				}

				var parentC = materializer.DataSet.Tables[attribute.BelongsToSchemaObjectClass.Name].Columns[attribute.IDForVirtualRelation.Name];

				DataColumn childC;
				// Identity comparison picks which link table column is the child. An attribute
				// that is neither the left nor the right one records nothing.
				if (ReferenceEquals(attribute, relation.LeftAttribute))
				{
					childC = materializer.DataSet.Tables[relation.LeftNMAttribute.BelongsToSchemaObjectClass.Name].Columns[relation.LeftNMAttribute.Name];
					_dataRelations.Add(dataRelations, new DataRelation(dataRelations, parentC, childC));
				}
				else if (ReferenceEquals(attribute, relation.RightAttribute))
				{
					childC = materializer.DataSet.Tables[relation.RightNMAttribute.BelongsToSchemaObjectClass.Name].Columns[relation.RightNMAttribute.Name];
					_dataRelations.Add(dataRelations, new DataRelation(dataRelations, parentC, childC));
				}
			}
		}

		/// <summary>
		/// Add TableDepth extended Property to the tables in the DataSet.
		/// The depth at which the tables are created is stored in _tablesToLoadDepth dictionary.
		/// </summary>
		private void AddTableDepth(DataSet schemaDataSet)
		{
			foreach (var tableName in _tablesToLoadDepth.Keys)
			{
				// Table could not be loaded because of Hide settings or special cases.
				if (!schemaDataSet.Tables.Contains(tableName)) continue;

				schemaDataSet.Tables[tableName].ExtendedProperties["TableDepth"] =
					_tablesToLoadDepth[tableName];
			}
		}

		/// <summary>
		/// Build an expression query for the passed ObjectClass
		/// </summary>
		private ExpressionQuery BuildExpressionQueryForSchemaObjectClass(ObjectClass objectClass, IMaterializer materializer)
		{
			// Prepare the ExpressionQuery to build the sql-statement
			ExpressionQuery ownExpression = new ExpressionQuery(objectClass, materializer, IsSecured.Unsecured);

			// Only non-virtual attributes become selected columns.
			foreach (ObjectAttribute oa in objectClass.AttributeTable)
			{
				// Virtual attributes can be skipped, because they are always built from the opposite relation attribute.
				if (oa.IsVirtual)
				{
				}
				else
				{
					AttributeExpression expr = AttributeExpression.BuildFromSchemaObjectAttribute(oa);
					ownExpression.ColumnExpressions.Add(expr);
				}
			}

			ownExpression.SelectTableName = objectClass.Name;
			// Runs once the columns and table name are set; the where expression is assigned after
			// it and is prepared separately by PrepareWhereCondition.
			ownExpression.PrepareMaterialize();

			ownExpression.ReportOnlyQuery = true;
			ownExpression.WhereExpression = GetModeConditions(objectClass);
			ownExpression.SuppressRecompile = true;
			ownExpression.PrepareWhereCondition();
			ownExpression.IsPrepared = true;
			ownExpression.AllowDistinct = true;

			return ownExpression;
		}

		/// <summary>
		/// Build a condition, that ensures that right items are being selected according to requested modes.
		/// </summary>
		/// <returns></returns>
		private BaseExpression GetModeConditions(ObjectClass objectClass)
		{
			// Each slot is null when its filter is not wanted. Example: LoadObsolete false,
			// HideMode true, LoadStaging true gives the obsolete and hidden conditions, with the
			// staging slot null.
			BaseExpression obsoleteCondition = _schemaManager.LoadObsolete
				? null
				: GetModeCondition(objectClass, "obsolete");
			BaseExpression hideCondition = _schemaManager.HideMode
				? GetModeCondition(objectClass, "Hidden")
				: null;
			BaseExpression stagingCondition = _schemaManager.LoadStaging
				? null
				: GetModeCondition(objectClass, "Staging");

			return BaseExpression.AndLogicalCombineExpressions(obsoleteCondition, BaseExpression.AndLogicalCombineExpressions(hideCondition, stagingCondition));
		}

		/// <summary>
		/// Builds one condition for hidden or obsolete.
		/// </summary>
		private BaseExpression GetModeCondition(ObjectClass objectClass, string attributeName)
		{
			// only access attributes, that exist in SchemaObjectClass.
			if (!_startObjectClass.AttributeTable.Contains(attributeName))
			{
				// For example, if the start class has no Staging attribute, no table gets a
				// staging filter.
				return null;
			}

			// attribute is <> to 1 because hidden or obsolete should not be true.
			// Or <> 0 is not used, because in MSSQL2005 the value is filled with
			// 1 or 0 while in MSSQL2000 the value may be filled with null although
			// it is not NULLable. In the extreme case it could also be that the
			// column (hidden) does not exist.
			var hiddenExpression = new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.UnEqual)
			{
				LeftExpression = new AttributeExpression(attributeName),
				RightExpression = new LiteralExpression(1, Query.AttributeType.ShortType)
			};

			// Listed tables apply the comparison through their reference attributes, each use on
			// its own clone so no node is shared between branches. Unlisted classes get null and
			// have no filter from this mode.
			switch (objectClass.Name)
			{
				case "BasicSchemaDataAttribute":
					return new AttributeExpression("BelongsToSchemaObjectAttribute") { ChildExpression = hiddenExpression.Clone() };

				case "BasicSchemaDataTable":
					return new AttributeExpression("SchemaDataAttributes")
					{
						ChildExpression = new AttributeExpression("BelongsToSchemaObjectAttribute") { ChildExpression = hiddenExpression.Clone() }
					};

				case "Schema-MetaInfo":
					// A meta info row passes if any one of its four references passes the
					// comparison.
					return new BinaryOperatorExpression(OperatorType.LogicalOr, BinaryOperatorSubType.Or)
					{
						LeftExpression = new AttributeExpression("BelongsToAttribute") { ChildExpression = hiddenExpression.Clone() },
						RightExpression = new BinaryOperatorExpression(OperatorType.LogicalOr, BinaryOperatorSubType.Or)
						{
							LeftExpression = new AttributeExpression("BelongsToClass") { ChildExpression = hiddenExpression.Clone() },
							RightExpression =
							new BinaryOperatorExpression(OperatorType.LogicalOr, BinaryOperatorSubType.Or)
							{
								LeftExpression = new AttributeExpression("BelongsToType") { ChildExpression = hiddenExpression.Clone() },
								RightExpression = new AttributeExpression("BelongsToRelation") { ChildExpression = hiddenExpression.Clone() }
							}
						}
					};

				case "BasicSchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex":
					return GetContainedAttributeIndexCondition(attributeName);

				case "SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex":
					return GetIncludedAttributeIndexCondition(attributeName);

				case "BasicSchemaObjectTypeToClass":
					// A type-to-class link row passes only when both the referenced type and the
					// referenced class pass.
					return new BinaryOperatorExpression(OperatorType.LogicalAnd, BinaryOperatorSubType.And)
					{
						LeftExpression = new AttributeExpression("RelatedSchemaObjectType") { ChildExpression = hiddenExpression.Clone() },
						RightExpression = new AttributeExpression("RelatedSchemaObjectClass") { ChildExpression = hiddenExpression.Clone() }
					};

				case "SchemaDataTableRule":
					return GetDataTableRuleCondition(attributeName);

				case "SchemaRelation-BasicSchemaObjectType2SchemaSecurityTypeGroup":
					return new AttributeExpression("SecurityGroup") { ChildExpression = hiddenExpression.Clone() };

				default:
					return null;
			}
		}

		/// <summary>
		/// With "Hidden" and 1, the first part reads "Not exists(subquery(BasicSchemaObjectType as
		/// a, a.ID, a.Hidden=1 and a.id = base.[BelongsToObjectType]))". A rule row is kept only
		/// when all three NOT EXISTS checks hold.
		/// </summary>
		private BaseExpression GetDataTableRuleCondition(string attributeName, int hiddenValue = 1)
		{
			WhereExpressionParser parser = new WhereExpressionParser();

			return
				parser.Parse(string.Format("Not exists(subquery({0} as a, a.ID, a.{1}={2} and a.id = base.[BelongsToObjectType]))",
					"BasicSchemaObjectType", attributeName, hiddenValue) +
				" AND " +
				string.Format("Not exists(subquery({0} as a, a.ID, a.{1}={2} and a.Attributes.StoredInSchemaDataAttribute.StoredInSchemaDataTable.id = base.BelongsToDataTable))",
					"BasicSchemaObjectClass", attributeName, hiddenValue) +
				" AND " +
				string.Format("Not exists(subquery({0} as a, a.ID, a.{1}={2} and a.StoredInSchemaDataAttribute.id = base.[BelongsToDataAttribute]))",
					"BasicSchemaAttributeClass", attributeName, hiddenValue));
		}

		/// <summary>
		/// Keeps a link row only when no BasicSchemaAttributeClass with the flag equal to
		/// hiddenValue has a UsedInIndex or IncludedInIndex id equal to the row's
		/// ContainsAttribute.
		/// </summary>
		private BaseExpression GetContainedAttributeIndexCondition(string attributeName, int hiddenValue = 1)
		{
			WhereExpressionParser parser = new WhereExpressionParser();

			return
				parser.Parse(
					string.Format("Not exists(subquery({0} as a, a.ID, a.{1}={2} and a.UsedInIndex.id = base.ContainsAttribute))",
						"BasicSchemaAttributeClass", attributeName, hiddenValue) +
					" AND " +
					string.Format("Not exists(subquery({0} as a, a.ID, a.{1}={2} and a.IncludedInIndex.id = base.ContainsAttribute))",
						"BasicSchemaAttributeClass", attributeName, hiddenValue));
		}

		/// <summary>
		/// This is the same check as GetContainedAttributeIndexCondition, but it joins on IncludedAttribute, the
		/// column name in the other link table.
		/// </summary>
		private BaseExpression GetIncludedAttributeIndexCondition(string attributeName, int hiddenValue = 1)
		{
			// Callers use the default hiddenValue of 1, as in the other two condition builders.
			WhereExpressionParser parser = new WhereExpressionParser();

			return
				parser.Parse(
					string.Format("Not exists(subquery({0} as a, a.ID, a.{1}={2} and a.UsedInIndex.id = base.IncludedAttribute))",
						"BasicSchemaAttributeClass", attributeName, hiddenValue) +
					" AND " +
					string.Format("Not exists(subquery({0} as a, a.ID, a.{1}={2} and a.IncludedInIndex.id = base.IncludedAttribute))",
						"BasicSchemaAttributeClass", attributeName, hiddenValue));
		}

		/// <summary>
		/// Get the hide mode setting from the database.
		/// </summary>
		/// <returns>returns HideMode if the SchemaVersion.HideMode column exists. Otherwise false.</returns>
		private bool GetHideModeSettingFromDB(SPSTransaction transaction)
		{
			// The SQL checks the SQL Server catalog for the column dbo.SchemaVersion.HideMode. The
			// select runs through exec only when the column exists, so a missing column never
			// fails the batch; otherwise the batch returns tinyint 0. The result is unboxed to
			// byte, matching that tinyint.
			QueryCommandBuilder queryBuilder = new QueryCommandBuilder(_schemaManager,
																																 transaction);

			// Check if SchemaVersion.HideMode column exists
			byte hideMode = (byte)queryBuilder.ExecuteScalar(_schemaManager.DefaultDataConnector, "if (exists(select * from sys.tables t inner join sys.schemas s on t.schema_id = s.schema_id inner join sys.columns c on c.object_id=t.object_id where t.name='SchemaVersion' and s.name='dbo' and c.name='HideMode'))\r\n\t\t\texec('select top 1 HideMode from SchemaVersion')\r\n\t\t\telse\r\n\t\t\tselect cast(0 as tinyint)");

			// Only the value 1 enables hide mode; a missing column yields 0 and therefore false.
			return hideMode == 1;
		}
	}
}
