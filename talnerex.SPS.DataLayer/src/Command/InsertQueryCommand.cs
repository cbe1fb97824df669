using System;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Profiling;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Command
{
	/// <summary>
	/// This InsertQueryCommand allows to copy value within the Database exactly the way SQL Insert works.
	/// In SPSAF, this queryCommand can fill new objects in the database from queries.
	/// 
	/// this method uses the same SPS Query Langugage for parsing.
	/// TargetAttributes contains a comma separate list of attributeOrCalculations
	/// using the SPS Querylanauge. These attributes are filled from the SourceColumns supplied within
	/// SourceAlias defined by SourceColumns and SourceWhere.
	/// that means the Query can be used for the original SQL behaviour e.g.
	/// 
	///	INSERT [targetAttributes] SELECT [sourceColumns] FROM [sourceAlias] WHERE [sourceWhereString]
	/// 
	/// INSERT [targetString] 
	/// SELECT sourceString 
	/// FROM [sourceAlias] 
	/// WHERE [sourceWhereString]
	/// 
	/// TargetString,SourceAlias,SourceString and 
	/// whereString are all evaluated each as written in the SPS Query Language.
	/// </summary>
	public class InsertQueryCommand : UpdateCommand
	{
		private readonly ObjectClass _targetClass;
		private IAttribute[] _targetAttributes;

		private string[] _sourceAliasClass;
		private BaseExpression[] _sourceColumns;
		private BaseExpression _whereExpression;

		private readonly bool _sourceDistinct;

		private readonly SchemaManager _schemaManager;
		private ColumnExpressionParser _parser;

		private readonly string _sourceAliasString;
		private readonly string _targetAttributesString;
		private readonly string _sourceColumnsString;
		private readonly string _sourceWhereString;

		private readonly ObjectClass _objectClass;

		/// <summary>
		/// top X clause for the InsertQueryCommand
		/// </summary>
		public int TopClause { get; set; }

		/// <summary>
		/// Shared checks for every public constructor: the target class must exist and the target
		/// list must not be null or empty.
		/// </summary>
		private InsertQueryCommand(Guid targetClassID, string targetAttributes, bool sourceDistinct, SchemaManager schemaManager )
			: base(schemaManager)
		{
			_schemaManager = schemaManager;
			_sourceDistinct = sourceDistinct;
			_targetAttributesString = targetAttributes;

			if (!_schemaManager.ContainsClass(targetClassID))
			{
				throw new SPSDataEngineException(typeof(InsertQueryCommand), "TargetClassIDNotFound", targetClassID);
			}

			_targetClass = _schemaManager.GetClass(targetClassID);
			if (string.IsNullOrEmpty(targetAttributes))
			{
				throw new SPSDataEngineException(typeof(InsertQueryCommand), "TargetAttributesEmpty");
			}
			
		}

		/// <summary>
		/// Insert Query using targetClassID with the attributeOrQuery of the Query language pattern
		/// using sourceAlias,sourceDistinctness,columnsources in whichever language the SQL querylanguage 
		/// supports for none standard queries.
		/// </summary>
		/// <param name="targetClassID"></param>
		/// <param name="targetAttributes"></param>
		/// <param name="sourceAlias"></param>
		/// <param name="sourceDistinct"></param>
		/// <param name="sourceColumns"></param>
		/// <param name="sourceWhereString"></param>
		public InsertQueryCommand(Guid targetClassID, string targetAttributes, string sourceAlias, bool sourceDistinct, string sourceColumns,
			string sourceWhereString) : this(targetClassID, targetAttributes, sourceAlias, sourceDistinct,sourceColumns,sourceWhereString,SPSDataEngine.Instance().GetSchemaManagerForActualContext())
        {}

		internal InsertQueryCommand(Guid targetClassID, string targetAttributes, string sourceAlias, bool sourceDistinct, string sourceColumns,
			string sourceWhereString, SchemaManager schemaManager) : this(targetClassID, targetAttributes, sourceDistinct, schemaManager)
		{
			_sourceAliasString = sourceAlias;
			_sourceColumnsString = sourceColumns;
			_sourceWhereString = sourceWhereString;

			_objectClass = null;
		}

		/// <summary>
		/// Insert-Query using a targetClass with a sourceClasse Query Insert pattern of the query language.
		/// </summary>
		/// <param name="targetClassID"></param>
		/// <param name="targetAttributes"></param>
		/// <param name="sourceDistinct"></param>
		/// <param name="sourceClassID"></param>
		/// <param name="sourceColumns"></param>
		/// <param name="sourceWhereString"></param>
		public InsertQueryCommand(Guid targetClassID, string targetAttributes, bool sourceDistinct, Guid sourceClassID, string sourceColumns,
			string sourceWhereString) : this(targetClassID, targetAttributes, sourceDistinct, sourceClassID,sourceColumns,sourceWhereString,SPSDataEngine.Instance().GetSchemaManagerForActualContext())
		{ }

		internal InsertQueryCommand(Guid targetClassID, string targetAttributes, bool sourceDistinct, Guid sourceClassID, string sourceColumns,
			string sourceWhereString, SchemaManager schemaManager) : this(targetClassID, targetAttributes, sourceDistinct, schemaManager)
		{

			if (!_schemaManager.ContainsClass(sourceClassID))
			{
				throw new SPSDataEngineException(typeof(InsertQueryCommand), "SourceClassIDNotFound", sourceClassID);
			}
			_objectClass = _schemaManager.GetClass(sourceClassID);
			// When given a source class ID, the source is that class aliased as base, so columns
			// and where clause can refer to base.
			_sourceAliasString = "[" + _objectClass.Name + "] AS base";
			_sourceColumnsString = sourceColumns;
			_sourceWhereString = sourceWhereString;
		}

		/// <summary>
		/// Runs on each execution so parameters merged from a parent are included.
		/// </summary>
		private void InitSources()
		{
			if (string.IsNullOrEmpty(_sourceColumnsString))
			{
				throw new SPSDataEngineException(typeof(InsertQueryCommand), "SourceColumnsEmpty");
			}

			//We need to make sure that all attributes in the expression we 
			//are parsing have actually been defined with enough information to get 
			//all field types properly.
			_parser = new ColumnExpressionParser();
			ExpressionTable targetAttributesObjects = _parser.Parse(_targetAttributesString);
			// Holds one entry per parsed target; each must be a plain attribute of the target
			// class, with no child path or calculation.
			_targetAttributes = new ObjectAttribute[targetAttributesObjects.Count];
			// Parameterization is turned off for target, source and where expressions.
			VisitorOptimizeParametrization visitorOptimizeParametrization = new VisitorOptimizeParametrization() { AllowParametrization = false };
			VisitorAddSchemaInfo visitorAddSchemaInfoTarget = new VisitorAddSchemaInfo(_targetClass);
			for (int i = 0; i < targetAttributesObjects.Count; i++)
			{
				targetAttributesObjects[i] = visitorAddSchemaInfoTarget.AddSchemaInfo(targetAttributesObjects[i]);
				targetAttributesObjects[i] = targetAttributesObjects[i].AcceptVisitor(visitorOptimizeParametrization);
                var attrExpression = targetAttributesObjects[i] as AttributeExpression;
				if (attrExpression == null || attrExpression.ChildExpression != null || attrExpression.ObjectAttribute == null)
				{
					throw new SPSDataEngineException(typeof (InsertQueryCommand), "TargetAttributeBasicList");
				}
				_targetAttributes[i] = attrExpression.ObjectAttribute;
			}

			SubQueryAliasTable sourceClassAliases = new SubQueryAliasTable();
			SubQueryAliasTable sourceClassColumnAliases = new SubQueryAliasTable();

			if (!string.IsNullOrEmpty(_sourceAliasString))
			{
				sourceClassAliases.AddParseResult(_sourceAliasString, _parser, SchemaManager);
			}

			sourceClassColumnAliases.Add(sourceClassAliases);

			SubQueryAliasTable sourceClassWhereColumnAliases = new SubQueryAliasTable();
			sourceClassWhereColumnAliases.Add(sourceClassAliases);

			ExpressionTable sourceColumns = _parser.Parse(_sourceColumnsString);
			// Targets and source columns match by position, so their counts must be equal; for
			// example three targets need three source columns.
			if (_targetAttributes.Length != sourceColumns.Count)
			{
				throw new SPSDataEngineException(typeof(InsertQueryCommand), "TargetSourceColumnsCount");
			}

			_sourceColumns = new BaseExpression[sourceColumns.Count];
			VisitorAddSchemaInfo visitorAddSchemaInfoSource = _objectClass != null ?
				new VisitorAddSchemaInfo(_objectClass) :
				new VisitorAddSchemaInfo(_schemaManager);
			visitorAddSchemaInfoSource.SetParameters(AsqlParameters);
			for (int i = 0; i < sourceColumns.Count; i++)
			{
				BaseExpression columnExp = sourceColumns[i];
				// Each column gets its own copy of the alias table so resolving one column cannot
				// change another column's aliases.
				columnExp.SubQueryAliasTable = sourceClassColumnAliases.Clone();
				columnExp = visitorAddSchemaInfoSource.AddSchemaInfo(columnExp);
				columnExp = columnExp.AcceptVisitor(visitorOptimizeParametrization);
				// Each source column has to resolve to one value per row; a column with several
				// values fails here.
				if (columnExp.HasUniqueResults == HasUniqueResults.NotUnique)
				{
					throw new SPSDataEngineException(typeof(InsertQueryCommand), "SourceColumnsUniqueResult");
				}
				columnExp = SqlAstCreatorVisitor.ConstructAst(columnExp, AsqlParameters);
				_sourceColumns[i] = columnExp;
			}

			WhereExpressionParser whereParser = new WhereExpressionParser();
			_whereExpression = whereParser.Parse(_sourceWhereString);
			_whereExpression.SubQueryAliasTable = sourceClassWhereColumnAliases;
			_whereExpression = visitorAddSchemaInfoSource.AddSchemaInfo(_whereExpression);
			_whereExpression = _whereExpression.AcceptVisitor(visitorOptimizeParametrization);
			_whereExpression = SqlAstCreatorVisitor.ConstructAst(_whereExpression, AsqlParameters);

			// Stored as alternating alias and class name pairs. For example two aliases give four
			// entries: alias1, class1, alias2, class2.
			_sourceAliasClass = new string[sourceClassAliases.Count * 2];
			int idx = 0;
			foreach (string tableAlias in sourceClassAliases.Keys)
			{
				_sourceAliasClass[idx] = tableAlias;
				idx ++;
				_sourceAliasClass[idx] = sourceClassAliases[tableAlias].Name;
				idx ++;
			}
		}
		internal override void ExecuteInternal()
		{
			Profiler.LogInsertQueryCommandStart(_targetClass.Name,_sourceAliasString, _targetAttributesString,_sourceColumnsString,_sourceWhereString);
			DateTime start = DateTime.Now;

			InitSources();

			CommandBuilder.ExecuteInsertWithQuery(_targetClass, _targetAttributes, _sourceDistinct, _sourceColumns,
				_whereExpression, TopClause, _sourceAliasClass);

			long durationTicks = DateTime.Now.Ticks - start.Ticks;

			Profiler.LogInsertQueryCommandEnd(_targetClass.Name, _sourceAliasString, _targetAttributesString, _sourceColumnsString, _sourceWhereString, durationTicks);
		}
	}
}
