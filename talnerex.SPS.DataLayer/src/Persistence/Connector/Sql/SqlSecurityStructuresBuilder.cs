/*
 * Generates SQL Server script text for row-level security from one security structure definition.
 * The definition holds hierarchy dimensions, list relation dimensions and scalar values. Most
 * methods loop over those collections, collect SQL fragments in StringBuilders, and fill the
 * placeholders of a named script template read through ScriptResources. The read view builder
 * instead runs its statements through an IQueryCommand and records every view it creates in the
 * definition's ReadViews and DenyViews. The cache refresh procedure is assembled entirely in code,
 * as a chain of temporary tables that removes redundant rules before the persistent cache is
 * synchronised.
 */
using System.Collections.Generic;
using System.Text;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Resources;
using talnerex.SPS.DataLayer.Schema.Builder.Hierarchie;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
	/// <summary>
	/// Builds the security views, the user rule cache table and its refresh procedure for one
	/// security structure definition.
	/// </summary>
	internal class SqlSecurityStructuresBuilder
	{
		/// <summary>
		/// Definition whose Hierarchie, ListRelation and ScalarValue collections drive every
		/// generated fragment; read view creation also adds entries to its ReadViews and DenyViews.
		/// </summary>
		readonly SchemaDefinitionSecurityStructure _viewDefinition;

		internal SqlSecurityStructuresBuilder(SchemaDefinitionSecurityStructure viewDefinition)
		{
			_viewDefinition = viewDefinition;
		}

		/// <summary>
		/// Joins one hierarchy path table per hierarchy on the base row's optimized column and
		/// exposes that row's Path as "&lt;Column&gt;Path", so Column "Org" gives alias CCBOrgPath
		/// and output column OrgPath. List relation columns are renamed from optimized to logical
		/// names, and scalar columns are passed through. Every field begins with ", ", so the
		/// template must supply the column before them; placeholders are table name, joins, fields,
		/// schema.
		/// </summary>
		internal string BuildObjectDimensionView(string schema)
		{
			StringBuilder joins = new StringBuilder();
			StringBuilder fields = new StringBuilder();

			foreach (var hierarchie in _viewDefinition.Hierarchie)
			{
				joins.AppendFormat(@"
	INNER JOIN [{0}] [CCB{1}Path] ON
		[CCB{1}Path].IDBase = Base.[{2}] ",
					hierarchie.HierarchiePathClass, hierarchie.Column, hierarchie.OptimizedColumn);

				fields.AppendFormat(", [CCB{0}Path].Path AS [{0}Path]",
					hierarchie.Column);
			}

			foreach (var listRelation in _viewDefinition.ListRelation)
			{
				fields.AppendFormat(", Base.[{0}] AS [{1}]", listRelation.OptimizedColumn, listRelation.Column);
			}

			foreach (var scalarValue in _viewDefinition.ScalarValue)
			{
				fields.AppendFormat(", Base.[{0}]", scalarValue.ScalarColumn);
			}

			return string.Format(ScriptResources.ReadScriptResource("CreateObjectDimensionViewSecurity"),
									_viewDefinition.CommonClassTableName, joins, fields, schema);
		}

		/// <summary>
		/// Turns each user rule into one row of match patterns for the other views.
		/// </summary>
		internal string BuildDataRuleDimensionView()
		{
			StringBuilder columns = new StringBuilder();
			StringBuilder listColumns = new StringBuilder();
			StringBuilder joins = new StringBuilder();
			StringBuilder listJoins = new StringBuilder();

			foreach (var hierarchie in _viewDefinition.Hierarchie)
			{
				// The rule's path gets '%' appended when Inherit = 1, so a path P becomes P% and
				// LIKE also matches everything below it. A missing rule row or path collapses to
				// '%', which matches any path and so leaves that hierarchy unrestricted.
				columns.AppendFormat(@"
	, ISNULL([PLC{0}].Path + CASE WHEN [RLD{0}].Inherit = 1 THEN '%'
		ELSE '' END, '%') {0}Path ",
					hierarchie.Column);

				joins.AppendFormat(@"
	LEFT JOIN [{1}] [RLD{0}] ON [RLD{0}].[Expression-ObjectID] = SCR.[Expression-ObjectID]
	LEFT JOIN [{2}] [PLC{0}] ON [PLC{0}].IDBase = [RLD{0}].[{0}]",
							hierarchie.Column, hierarchie.DimensionClass, hierarchie.HierarchiePathClass);
			}

			foreach (var listRelation in _viewDefinition.ListRelation)
			{
				// Yields the rule's own ID when a row exists in the list relation dimension table,
				// otherwise NULL; the count and access views read NULL as no restriction on that
				// list dimension.
				listColumns.AppendFormat(@"
	, CASE WHEN [RLC{0}].RuleDimension IS NOT NULL THEN SCR.ID ELSE NULL END [{0}]",
							listRelation.Column);

				listJoins.AppendFormat(@"
		LEFT JOIN [{0}] [RLC{1}] ON [RLC{1}].[{1}Rule] = SCR.ID",
						listRelation.ListRelationDimensionTable, listRelation.Column);
			}
			return string.Format(ScriptResources.ReadScriptResource("CreateDataRuleDimensionViewSecurity"),
							columns, listColumns, joins, listJoins);
		}

		/// <summary>
		/// Same column and predicate builder as the read variant; only the template differs.
		/// </summary>
		internal string BuildDataViewCheckInsertAccess()
		{
			return BuildDataViewCheckAccess("CreateDataViewCheckInsertSecurity");
		}

		internal string BuildDataViewCheckReadAccess()
		{
			return BuildDataViewCheckAccess("CreateDataViewCheckReadSecurity");
		}

		/// <summary>
		/// Both check views compare a candidate row d against base on each hierarchy's node ID.
		/// Column lines end with a comma so the template can append fixed columns after them.
		/// </summary>
		string BuildDataViewCheckAccess(string baseResource)
		{
			StringBuilder columns = new StringBuilder();
			StringBuilder listColumns = new StringBuilder();
			StringBuilder predicates = new StringBuilder();
			StringBuilder listPredicates = new StringBuilder();

			foreach (var hierarchie in _viewDefinition.Hierarchie)
			{
				columns.AppendFormat(@"
{0}ID, {0}ObjectID, {0}Depth,
",
				hierarchie.Column);

				predicates.AppendFormat(@"
AND d.{0}ID= base.{0}ID
",
						hierarchie.Column);
			}

			foreach (var listRelation in _viewDefinition.ListRelation)
			{
				listColumns.AppendFormat(@"[{0}],",
						listRelation.Column);
				// Plain equality is never true for two NULLs in SQL, so both-NULL is tested
				// separately and counts as a match.
				listPredicates.AppendFormat(@"
AND ((base.[{0}] IS NULL AND d.[{0}] IS NULL) OR base.[{0}] = d.[{0}] )",
						listRelation.Column);
			}

			return string.Format(ScriptResources.ReadScriptResource(baseResource),
				columns, listColumns, predicates, listPredicates);
		}

		/// <summary>
		/// Expands each cached rule pattern into concrete hierarchy nodes: every path table row
		/// whose path LIKE the rule's pattern (alias urc) becomes a row. It carries the ID,
		/// ObjectID and Depth columns that the insert and read check views compare.
		/// </summary>
		internal string BuildDataViewCheckAccess()
		{
			StringBuilder columns = new StringBuilder();
			StringBuilder listColumns = new StringBuilder();
			StringBuilder joins = new StringBuilder();

			foreach (var hierarchie in _viewDefinition.Hierarchie)
			{
				columns.AppendFormat(@"
[CCB{0}Path].idbase {0}ID, [CCB{0}Path].UsedInType {0}ObjectID, [CCB{0}Path].depth {0}Depth,
",
				hierarchie.Column);

				joins.AppendFormat(@"
	  INNER JOIN [{0}] [CCB{1}Path] ON
			[CCB{1}Path].path like urc.{1}path
",
					hierarchie.HierarchiePathClass, hierarchie.Column);
			}

			foreach (var listRelation in _viewDefinition.ListRelation)
			{
				listColumns.AppendFormat(@"[{0}],",
						listRelation.Column);
			}

			return string.Format(ScriptResources.ReadScriptResource("CreateDataViewCheckAccessSecurity"),
									columns, listColumns, joins);
		}

		/// <summary>
		/// Base rows pass when every hierarchy path matches the rule pattern and every list column
		/// is either equal to the rule's value or NULL on either side.
		/// </summary>
		internal string BuildDataViewAccess(string schema)
		{
			StringBuilder hierarchiePredicates = new StringBuilder();
			StringBuilder listPredicates = new StringBuilder();
			StringBuilder scalarPredicates = new StringBuilder();

			foreach (var hierarchie in _viewDefinition.Hierarchie)
			{
				hierarchiePredicates.AppendFormat(@"
	AND ([base].[{0}Path] LIKE [Rule].[{0}Path]) ",
					hierarchie.Column, hierarchie.OptimizedColumn);
			}

			foreach (var listRelation in _viewDefinition.ListRelation)
			{
				listPredicates.AppendFormat(@"
	AND (base.[{0}] IS NULL OR [Rule].[{0}] IS NULL OR
			 (base.[{0}] = [Rule].[{0}] ))",
					listRelation.Column);
			}

			foreach (var scalarValueDefinitions in _viewDefinition.ScalarValue)
			{
				// Each fragment starts with OR, so the template must supply the condition it
				// extends. A NULL bound is skipped and a NULL base value counts as 0. Example:
				// with GreaterThanEqual 5, LessThanEqual 10 and a NULL base value, 0 fails the
				// lower bound.
				scalarPredicates.AppendFormat(@"
		 OR (([Rule].Scalar = '{0}' ) AND 
				([Rule].ScalarEqual IS NULL OR ([Rule].ScalarEqual = ISNULL(base.[{1}], 0))) AND
				([Rule].ScalarGreaterThanEqual IS NULL OR ([Rule].ScalarGreaterThanEqual <= ISNULL(base.[{1}], 0))) AND
				([Rule].ScalarLessThanEqual IS NULL OR ([Rule].ScalarLessThanEqual >= ISNULL(base.[{1}], 0))))",
					scalarValueDefinitions.ScalarId, scalarValueDefinitions.ScalarColumn);
			}

			return string.Format(ScriptResources.ReadScriptResource("CreateDataViewAccessSecurity"),
				hierarchiePredicates, listPredicates, scalarPredicates, schema);
		}

		/// <summary>
		/// Counts per column how many rules actually restrict each dimension. A hierarchy counts
		/// only when its pattern is not the '%' wildcard; list and scalar columns count when not
		/// NULL. Each sum ends with a comma for the template.
		/// </summary>
		internal string BuildDataReadViewDimensionCount()
		{
			StringBuilder sumColumns = new StringBuilder();

			foreach (var hierarchie in _viewDefinition.Hierarchie)
			{
				sumColumns.AppendFormat(@"
sum(CASE WHEN [{0}Path] <> '%' THEN 1 ELSE 0 END) [{0}],", hierarchie.Column);
			}

			foreach (var listRelation in _viewDefinition.ListRelation)
			{
				sumColumns.AppendFormat(@"
sum(CASE WHEN [{0}] IS NOT NULL THEN 1 ELSE 0 END) [{0}],", listRelation.Column);
			}

			sumColumns.Append(@"
sum(CASE WHEN [Scalar] IS NOT NULL THEN 1 ELSE 0 END) [Scalar],");

			return string.Format(ScriptResources.ReadScriptResource("CreateDataReadViewDimensionCount"), sumColumns);
		}

		/// <summary>
		/// Fills four lists indexed by attribute position: hierarchies first, then list relations,
		/// then scalars. The same index must address the same attribute in every list, because the
		/// recursive helper reads them all by one index.
		/// </summary>
		internal void SecurityReadViewCreate(IQueryCommand buildCommand)
		{
			var joins = new List<string>();
			var predicates = new List<string>();
			var optimizedOneDimensionPredicates = new List<string>();
			var attributes = new List<string>();

			foreach (var hierarchie in _viewDefinition.Hierarchie)
			{
				joins.Add(string.Format(@"
	INNER JOIN [{0}] [CCB{1}Path] ON
		[CCB{1}Path].IDBase = Base.[{2}] ",
					   hierarchie.HierarchiePathClass, hierarchie.Column, hierarchie.OptimizedColumn));

				predicates.Add(string.Format(@"
	([CCB{0}Path].[Path] LIKE [Rule].[{0}Path]) ",
						hierarchie.Column));

				optimizedOneDimensionPredicates.Add(string.Format(@"
	([CCB{0}Path].[Path] LIKE [Rule].[{0}Path]) ", hierarchie.Column));

				attributes.Add(hierarchie.Column);
			}

			foreach (var listRelation in _viewDefinition.ListRelation)
			{
				// List columns come straight from the base table, so an empty join keeps joins
				// aligned with predicates and attributes.
				joins.Add("");
				predicates.Add(string.Format(@"
	(base.[{0}] = [Rule].[{1}] OR [Rule].[{1}] IS NULL)",
					listRelation.OptimizedColumn, listRelation.Column));

				optimizedOneDimensionPredicates.Add(string.Format(@"
	(base.[{0}] = [Rule].[{1}] OR [Rule].[{1}] IS NULL)",
					listRelation.OptimizedColumn, listRelation.Column));

				attributes.Add(listRelation.Column);
			}

			foreach (var scalarValueDefinitions in _viewDefinition.ScalarValue)
			{
				joins.Add("");
				// A rule with NULL Scalar places no scalar restriction; otherwise the rule's
				// scalar ID must match and each non-NULL bound must hold.
				predicates.Add(string.Format(@"
		 ([Rule].Scalar IS NULL
			 OR ([Rule].Scalar = '{0}' AND 
				([Rule].ScalarEqual IS NULL OR [Rule].ScalarEqual = ISNULL(base.[{1}], 0)) AND
				([Rule].ScalarGreaterThanEqual IS NULL OR [Rule].ScalarGreaterThanEqual <= ISNULL(base.[{1}], 0)) AND
				([Rule].ScalarLessThanEqual IS NULL OR [Rule].ScalarLessThanEqual >= ISNULL(base.[{1}], 0))))",
					scalarValueDefinitions.ScalarId, scalarValueDefinitions.ScalarColumn));

				optimizedOneDimensionPredicates.Add(string.Format(@"
		 ([Rule].Scalar IS NULL
			 OR ([Rule].Scalar = '{0}' AND 
				([Rule].ScalarEqual IS NULL OR [Rule].ScalarEqual = ISNULL(base.[{1}], 0)) AND
				([Rule].ScalarGreaterThanEqual IS NULL OR [Rule].ScalarGreaterThanEqual <= ISNULL(base.[{1}], 0)) AND
				([Rule].ScalarLessThanEqual IS NULL OR [Rule].ScalarLessThanEqual >= ISNULL(base.[{1}], 0))))",
					scalarValueDefinitions.ScalarId, scalarValueDefinitions.ScalarColumn));

				attributes.Add(scalarValueDefinitions.ScalarColumn);
			}
			// Starts one recursion per attribute; the helper extends it only with later indexes.
			// Every non-empty subset in definition order is produced once, so n attributes give
			// 2^n - 1 combinations. Example, n = 3: A, A_B, A_B_C, A_C, B, B_C, C.
			for (int i = 0; i < attributes.Count; i++)
			{
				// An empty list marks the first level, where the helper uses the one-dimension
				// predicate.
				var usedAttributes = new List<string>();

				SecurityReadViewCreate(buildCommand, _viewDefinition.CommonClassTableName, joins, predicates, optimizedOneDimensionPredicates, attributes, i, "", "", "", usedAttributes, _viewDefinition.HasArchiveSchema);
			}
		}

		/// <summary>
		/// One varchar path column per hierarchy, sized to StructureClassPathLength, and one
		/// uniqueidentifier per list relation. Each line ends with a comma so the template
		/// continues the column list.
		/// </summary>
		internal string BuildUserRuleCacheTable()
		{
			StringBuilder hierarchieColumns = new StringBuilder();

			foreach (var hierarchie in _viewDefinition.Hierarchie)
			{
				hierarchieColumns.AppendFormat(@"	[{0}Path] [varchar]({1}) NULL,
",
				hierarchie.Column, PathClassBuilder.StructureClassPathLength);
			}

			foreach (var listReltion in _viewDefinition.ListRelation)
			{
				hierarchieColumns.AppendFormat(@"	[{0}] [uniqueidentifier] NULL,
",
				listReltion.Column);
			}

			return string.Format(ScriptResources.ReadScriptResource("CreateUserRuleCacheTableSecurity"), hierarchieColumns);
		}

		/// <summary>
		/// Generates usp_PLSC_UserRuleCacheRefresh. It copies the user's rules into temp table 0.
		/// Each stage then copies table i to i+1, dropping rules covered by a broader one, and
		/// prunes list-specific rows covered by a list-NULL row. Finally PLSCUserRuleCache is
		/// synchronised with the last table inside a transaction.
		/// </summary>
		internal string BuildCacheRefreshProcedure()
		{
			StringBuilder tableColumns = new StringBuilder();
			StringBuilder unfillableColumns = new StringBuilder();
			StringBuilder queryInsertToColumns = new StringBuilder();

			// One table for the initial copy plus one per hierarchy stage, plus a stage comparing
			// all hierarchies together when there is more than one. Example: 0 hierarchies give 1
			// table and no stages, 1 gives 2 tables, 3 give 5.
			int size = _viewDefinition.Hierarchie.Count > 1 ? _viewDefinition.Hierarchie.Count + 2 : _viewDefinition.Hierarchie.Count + 1;
			var temporaryTables = new string[size];

			for (int i = 0; i < temporaryTables.Length; i++)
			{
				temporaryTables[i] = "#PLSCUserRuleCache_" + i;
			}

			// Slot k drops a row when another row's pattern for hierarchy k is strictly broader
			// (fst LIKE lst but different) and all other hierarchy paths are equal. The last slot
			// is filled only for two or more hierarchies and requires every path to be broader at
			// once.
			var temporaryKeyPredicates = new string[_viewDefinition.Hierarchie.Count + 1];
			var tempPredicateColumns = new StringBuilder();
			var insertPredicateColumns = new StringBuilder();

			var outerIlevel = 0;
			foreach (var hierarchie in _viewDefinition.Hierarchie)
			{
				unfillableColumns.AppendFormat(@"[{0}Path] ,",
					hierarchie.Column);
				tableColumns.AppendFormat(@"	[{0}Path] [varchar]({1}) COLLATE database_default NULL,
",
					hierarchie.Column, PathClassBuilder.StructureClassPathLength);
				temporaryKeyPredicates[outerIlevel] = string.Format(@"
AND fst.[{0}Path] like lst.[{0}Path]
AND lst.[{0}Path] <> fst.[{0}Path]",
				hierarchie.Column);

				foreach (var innerHierarchie in _viewDefinition.Hierarchie)
				{
					if (hierarchie.Column != innerHierarchie.Column)
					{
						temporaryKeyPredicates[outerIlevel] += string.Format(@"
AND lst.[{0}Path] = fst.[{0}Path]",
					innerHierarchie.Column);
					}
				}

				// Exact equality on every hierarchy path, used by the pruning deletes and the
				// final synchronisation.
				insertPredicateColumns.AppendFormat(@"
AND lst.[{0}Path] = fst.[{0}Path]",
				hierarchie.Column);
				outerIlevel++;
			}

			// One entry per list relation: its column name, and equality predicates over the other
			// list relation columns.
			var tempTableFirstInsertColumns = new string[_viewDefinition.ListRelation.Count];
			var insertColumnPredicates = new string[_viewDefinition.ListRelation.Count];
			// Column and join text per stage slot. Hierarchy slots copy list columns unchanged.
			// Slot Hierarchie.Count selects RuleDimension through a LEFT JOIN per list dimension
			// table on the rule's list column.
			var insertListRelationColumns = new string[_viewDefinition.Hierarchie.Count + 1];
			var insertHierarchieColumns = new string[_viewDefinition.Hierarchie.Count + 1];

			var levelCount = 0;
			foreach (var listRelation in _viewDefinition.ListRelation)
			{
				queryInsertToColumns.AppendFormat(@"[{0}] ,",
					listRelation.Column);
				tableColumns.AppendFormat(@"	[{0}] [uniqueidentifier] NULL,
",
					listRelation.Column);
				tempPredicateColumns.AppendFormat(@"
AND ((fst.[{0}] IS NULL AND lst.[{0}] IS NULL) OR (fst.[{0}] = lst.[{0}] ))",
					listRelation.Column);

				tempTableFirstInsertColumns[levelCount] = listRelation.Column;
				foreach (var innerListRelation in _viewDefinition.ListRelation)
				{
					if (listRelation.Column != innerListRelation.Column)
					{
						insertColumnPredicates[levelCount] += "AND  fst.[" + innerListRelation.Column + "] = lst.[" + innerListRelation.Column + "]\n";
					}
				}
				
				for (var hcounter = 0; hcounter < _viewDefinition.Hierarchie.Count; hcounter++)
				{
					insertListRelationColumns[hcounter] += $"[{listRelation.Column}], ";
					insertHierarchieColumns[hcounter] = "";
				}

				insertListRelationColumns[_viewDefinition.Hierarchie.Count] += $"[RLC{listRelation.Column}].RuleDimension, ";
				insertHierarchieColumns[_viewDefinition.Hierarchie.Count] += $"LEFT JOIN [{listRelation.ListRelationDimensionTable}] [RLC{listRelation.Column}] ON [RLC{listRelation.Column}].[{listRelation.Column}Rule] = fst.[{listRelation.Column}]\r\n\t\t\t\t\t";
				levelCount++;
			}

			if (_viewDefinition.Hierarchie.Count > 1)
			{
				foreach (var hierarchie in _viewDefinition.Hierarchie)
				{
					// Appends all broader-path conditions into the combined slot, which only the
					// extra stage table uses.
					temporaryKeyPredicates[_viewDefinition.Hierarchie.Count] += string.Format(@"
AND fst.[{0}Path] like lst.[{0}Path]
AND lst.[{0}Path] <> fst.[{0}Path]",
				hierarchie.Column);
				}
			}

			// NULL-safe equality on list and scalar columns, so rows compare only when they agree
			// on every non-hierarchy value.
			tempPredicateColumns.Append(@"
AND ((fst.[Scalar] IS NULL AND lst.[Scalar] IS NULL) OR (fst.[Scalar] = lst.[Scalar] ))
AND ((fst.[ScalarEqual] = lst.[ScalarEqual]) OR (fst.[ScalarEqual] IS NULL AND lst.[ScalarEqual] IS NULL))
AND ((fst.[ScalarGreaterThanEqual] = lst.[ScalarGreaterThanEqual]) OR (fst.[ScalarGreaterThanEqual] IS NULL AND lst.[ScalarGreaterThanEqual] IS NULL))
AND ((fst.[ScalarLessThanEqual] = lst.[ScalarLessThanEqual]) OR (fst.[ScalarLessThanEqual] IS NULL AND lst.[ScalarLessThanEqual] IS NULL))
");

			var queryBuilder = new StringBuilder();

			queryBuilder.Append(@"
CREATE PROCEDURE usp_PLSC_UserRuleCacheRefresh 
	@UserID uniqueidentifier
AS
BEGIN
	SET NOCOUNT ON;



");
			// Every temp table has the same layout. Permission columns default to 0, so the
			// per-permission inserts below leave the other three at 0.
			foreach (var table in temporaryTables)
			{
				queryBuilder.AppendFormat(@"
CREATE TABLE {0} (
	[UserID] [uniqueidentifier] NOT NULL,
	[Type] [uniqueidentifier] NULL,
	[Read] [int] NOT NULL DEFAULT ((0)),
	[Write] [int] NOT NULL DEFAULT ((0)),
	[Insert] [int] NOT NULL DEFAULT ((0)),
	[Delete] [int] NOT NULL DEFAULT ((0)),
{1}
	[Scalar] [uniqueidentifier] NULL,
	[ScalarEqual] [int] NULL,
	[ScalarGreaterThanEqual] [int] NULL,
	[ScalarLessThanEqual] [int] NULL)",
				table, tableColumns);
			}

			// DISTINCT copy of the user's rules, restricted to types mapped to the common class
			// through SchemaObjectTypeToClass.
			queryBuilder.AppendFormat(@"
INSERT INTO {0} (UserID, [Type], [Read], [Write], [Insert], [Delete], {1} {2} 
		Scalar, ScalarEqual, ScalarGreaterThanEqual, ScalarLessThanEqual)
SELECT DISTINCT UserID, [Type], [Read], [Write], [Insert], [Delete],  {1} {2}
		Scalar, ScalarEqual, ScalarGreaterThanEqual, ScalarLessThanEqual
		 FROM uvw_PLSC_Data_Rule_Dimension fst WHERE UserID = @UserID AND
		EXISTS(select * from SchemaObjectTypeToClass t2c 
			where t2c.RelatedSchemaObjectClass='{3}' AND t2c.RelatedSchemaObjectType=fst.[Type])
"
				, temporaryTables[0], unfillableColumns, queryInsertToColumns, _viewDefinition.CommonClassSchemaId);

			// A NULL list value means no restriction on that dimension. A row with a value is
			// therefore redundant when a row with NULL there agrees on permissions, other list
			// columns, hierarchy paths and scalars.
			for (var index = 0; index < tempTableFirstInsertColumns.Length; index++)
			{
				queryBuilder.AppendFormat(@"
DELETE {0} FROM {0} fst
WHERE fst.[{1}] IS NOT NULL
AND EXISTS(SELECT * FROM {0} lst
WHERE 
fst.UserId = lst.UserID
AND fst.[Type] = lst.[Type]
AND fst.[Read] = lst.[Read] 
AND fst.[Write] = lst.[Write] 
AND fst.[Insert] = lst.[Insert] 
AND fst.[Delete] = lst.[Delete]

AND lst.[{1}] IS NULL
{2}
{3}
AND ((fst.[Scalar] IS NULL AND lst.[Scalar] IS NULL) OR (fst.[Scalar] = lst.[Scalar] ))
AND ((fst.[ScalarEqual] = lst.[ScalarEqual]) OR (fst.[ScalarEqual] IS NULL AND lst.[ScalarEqual] IS NULL))
AND ((fst.[ScalarGreaterThanEqual] = lst.[ScalarGreaterThanEqual]) OR (fst.[ScalarGreaterThanEqual] IS NULL AND lst.[ScalarGreaterThanEqual] IS NULL))
AND ((fst.[ScalarLessThanEqual] = lst.[ScalarLessThanEqual]) OR (fst.[ScalarLessThanEqual] IS NULL AND lst.[ScalarLessThanEqual] IS NULL))

)
"
					, temporaryTables[0], tempTableFirstInsertColumns[index], insertColumnPredicates[index], insertPredicateColumns);
			}

			// Stage i reads table i and writes table i + 1. The last stage uses the RuleDimension
			// slot, so with 2 hierarchies stages 0, 1, 2 use slots 0, 1, 2.
			for (var i = 0; i < temporaryTables.Length - 1; i++)
			{
				var columnSlot = i == temporaryTables.Length - 2 ? _viewDefinition.Hierarchie.Count : i;
				// One insert per permission, skipping rows where it is 0. A row is dropped when
				// the same table holds an equal permission value with a broader pattern for the
				// stage's hierarchy and matching list and scalar values.
				foreach (var attributeType in new[] { "Read", "Write", "Delete", "Insert" })
				{
					queryBuilder.AppendFormat(@"
INSERT INTO {0} (UserID, [Type], [{2}], {3} {4}
		Scalar, ScalarEqual, ScalarGreaterThanEqual, ScalarLessThanEqual)
SELECT UserID, [Type], [{2}],  {3} {7}
		Scalar, ScalarEqual, ScalarGreaterThanEqual, ScalarLessThanEqual
FROM {1} fst {8}
WHERE [{2}] <> 0
 AND NOT EXISTS(SELECT * FROM {1} lst
WHERE 
fst.UserId = lst.UserID
AND fst.[Type] = lst.[Type]
AND fst.[{2}] = lst.[{2}] 
{5}
{6}
)
"
						, temporaryTables[i + 1], temporaryTables[i], attributeType, unfillableColumns, queryInsertToColumns, temporaryKeyPredicates[i], tempPredicateColumns, insertListRelationColumns[columnSlot], insertHierarchieColumns[columnSlot]);
				}
				// Repeats the list pruning on each stage's output, limited to the current user.
				for (var index = 0; index < tempTableFirstInsertColumns.Length; index++)
				{
					queryBuilder.AppendFormat(@"
DELETE {3} FROM {3} fst
WHERE fst.[{0}] IS NOT NULL AND fst.UserID = @UserID
AND EXISTS(SELECT * FROM {3} lst
WHERE 
fst.UserId = lst.UserID
AND fst.[Type] = lst.[Type]
AND fst.[Read] = lst.[Read] 
AND fst.[Write] = lst.[Write] 
AND fst.[Insert] = lst.[Insert] 
AND fst.[Delete] = lst.[Delete]

AND lst.[{0}] IS NULL
{1}
{2}
AND ((fst.[Scalar] IS NULL AND lst.[Scalar] IS NULL) OR (fst.[Scalar] = lst.[Scalar] ))
AND ((fst.[ScalarEqual] = lst.[ScalarEqual]) OR (fst.[ScalarEqual] IS NULL AND lst.[ScalarEqual] IS NULL))
AND ((fst.[ScalarGreaterThanEqual] = lst.[ScalarGreaterThanEqual]) OR (fst.[ScalarGreaterThanEqual] IS NULL AND lst.[ScalarGreaterThanEqual] IS NULL))
AND ((fst.[ScalarLessThanEqual] = lst.[ScalarLessThanEqual]) OR (fst.[ScalarLessThanEqual] IS NULL AND lst.[ScalarLessThanEqual] IS NULL))

)
"
						, tempTableFirstInsertColumns[index], insertColumnPredicates[index], insertPredicateColumns, temporaryTables[i + 1]);
				}
			}

			// Removes cache rows missing from the last temp table, then inserts missing ones,
			// matching on permissions, exact paths and NULL-safe list and scalar values so
			// unchanged rows stay. On error the catch block rolls back any open transaction and
			// re-raises the message.
			queryBuilder.AppendFormat(@"
BEGIN TRY


	BEGIN TRAN
	DELETE PLSCUserRuleCache FROM PLSCUserRuleCache fst WHERE UserID = @UserID
	AND NOT EXISTS(SELECT * FROM {0} lst
			WHERE
		fst.[Type] = lst.[Type]
		AND fst.[Read] = lst.[Read] 
		AND fst.[Write] = lst.[Write] 
		AND fst.[Insert] = lst.[Insert] 
		AND fst.[Delete] = lst.[Delete]
		{3}
		{4}
		)

	INSERT INTO PLSCUserRuleCache (UserID, [Type], [Read], [Write], [Delete], [Insert], {1} {2}
		Scalar, ScalarEqual, ScalarGreaterThanEqual, ScalarLessThanEqual)
	SELECT DISTINCT UserID, [Type], [Read], [Write], [Delete], [Insert],  {1} {2}
		Scalar, ScalarEqual, ScalarGreaterThanEqual, ScalarLessThanEqual
	FROM {0} AS lst
		WHERE NOT EXISTS(SELECT * FROM PLSCUserRuleCache fst
			WHERE
		fst.UserID = @UserID
		AND fst.[Type] = lst.[Type]
		AND fst.[Read] = lst.[Read] 
		AND fst.[Write] = lst.[Write] 
		AND fst.[Insert] = lst.[Insert] 
		AND fst.[Delete] = lst.[Delete]
		{3}
		{4}
		)

	COMMIT TRAN

END TRY
BEGIN CATCH
	-- Test XACT_STATE for 1 or -1.
	-- XACT_STATE = 0 means there is no transaction and
	-- a commit or rollback operation would generate an error.

	-- Test whether the transaction is uncommittable.
	IF (XACT_STATE()) <> 0
	BEGIN
		ROLLBACK TRANSACTION;
	END;

	DECLARE @ErrorMessage NVARCHAR(4000);
	DECLARE @ErrorSeverity INT;
	DECLARE @ErrorState INT;

	SELECT @ErrorMessage = ERROR_MESSAGE(),
		   @ErrorSeverity = ERROR_SEVERITY(),
		   @ErrorState = ERROR_STATE();

	-- Use RAISERROR inside the CATCH block to return 
	-- error information about the original error that 
	-- caused execution to jump to the CATCH block.
	RAISERROR (@ErrorMessage, -- Message text.
			   @ErrorSeverity, -- Severity.
			   @ErrorState -- State.
			   );

END CATCH;

END	
", temporaryTables[temporaryTables.Length - 1], unfillableColumns, queryInsertToColumns, insertPredicateColumns, tempPredicateColumns);
			return queryBuilder.ToString();
		}

		/// <summary>
		/// Adds one attribute to the combination built so far, creates its read and deny views,
		/// then recurses into every later attribute. Join text, "AND" predicate chain and "_Column"
		/// suffix accumulate along the path. Example: Org then Site gives suffix "_Org_Site", view
		/// uvw_PLSC_Access_Read_Org_Site and used attributes [Org, Site].
		/// </summary>
		void SecurityReadViewCreate(IQueryCommand buildCommand, string baseClass, List<string> joins,
			List<string> predicates, List<string> optimizedOneDimensionPredicates, List<string> attributes,
			int recursionCount, string join, string predicate, string attribute, List<string> usedAttributes, bool hasArchiveSchema)
		{
			if (recursionCount >= attributes.Count)
				return;

			join += joins[recursionCount];
			predicate += "\r\nAND " + predicates[recursionCount];
			attribute += "_" + attributes[recursionCount];

			// A new list per call keeps sibling branches from sharing one attribute list.
			var myUsedAttributes = new List<string>(usedAttributes) { attributes[recursionCount] };

			string specialPredicate;
			// A single attribute uses its one-dimension predicate; deeper levels use the full
			// accumulated chain.
			if (usedAttributes.Count == 0)
			{
				specialPredicate = "\r\nAND " + optimizedOneDimensionPredicates[recursionCount];
			}
			else
			{
				specialPredicate = predicate;
			}

			// Placeholders are base table, joins, predicate, suffix and schema; each view is
			// repeated in the Archive schema when one exists.
			buildCommand.ExecuteNonQuery(string.Format(ScriptResources.ReadScriptResource("CreateDataReadView"), baseClass, join, specialPredicate, attribute, "dbo"));
			if (hasArchiveSchema)
			{
				buildCommand.ExecuteNonQuery(string.Format(ScriptResources.ReadScriptResource("CreateDataReadView"), baseClass, join, specialPredicate, attribute, "Archive"));
			}

			// Records which attributes the view filters on.
			_viewDefinition.ReadViews.Add("uvw_PLSC_Access_Read" + attribute, myUsedAttributes);

			buildCommand.ExecuteNonQuery(string.Format(ScriptResources.ReadScriptResource("CreateDataReadViewDeny"), attribute, "dbo"));
			if (hasArchiveSchema)
			{
				buildCommand.ExecuteNonQuery(string.Format(ScriptResources.ReadScriptResource("CreateDataReadViewDeny"), attribute, "Archive"));
			}

			_viewDefinition.DenyViews.Add("uvw_PLSC_Access_Read_Deny" + attribute, myUsedAttributes);

			recursionCount += 1;

			// Recursing only into later indexes keeps attributes in definition order, so no
			// combination is built twice.
			for (int i = recursionCount; i < attributes.Count; i++)
			{
				SecurityReadViewCreate(buildCommand, baseClass, joins, predicates, optimizedOneDimensionPredicates, attributes, i, join, predicate, attribute, myUsedAttributes, hasArchiveSchema);
			}
		}
	}
}
