/*
 * Renders the FROM-clause source for one base table and turns expression trees into SQL text
 * against it. The constructor stores the table, database, schema and archive settings. ReInit then
 * writes the source fragment into a new StringBuilder, hands it to a JoinDisposer under the
 * start-table alias, and creates the SQL visitor over an alias table that holds only that
 * disposer. Each BuildStatement call points the shared visitor at a StringBuilder and lets the
 * expression render itself, so all calls share one visitor and one disposer until ReInit runs
 * again.
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    using System.Linq;
    using System.Text;
    using Query;
    using Schema.Internal;
    using Security;
    using System.Collections.Generic;

    class ExpressionStatementBuilder
    {
        /// <summary>
        /// Not readonly because ReInit replaces both the disposer and the visitor each time it
        /// runs.
        /// </summary>
        private JoinDisposer _joinDisposer;
        private VisitorBuilderSqlForBaseExpression _columnExpressionVisitor;
        private readonly SPSParameterCollection _spsParameters;
        private readonly DbContext _dbContext;
        /// <summary>
        /// When set, ReInit appends an xlock table hint after the source.
        /// </summary>
        private readonly bool _useUpdateHint;
        /// <summary>
        /// Alias the source gets in SQL, and also the prefix for the archive subquery aliases built
        /// below.
        /// </summary>
        private readonly string _startTableName;
        private readonly string _sourceTableName;
        private readonly string _sourceTableDb;
        /// <summary>
        /// Optional; when non-empty it is assigned to the disposer's Alias after the disposer is
        /// constructed.
        /// </summary>
        private readonly string _joinDisposerAliasName;
        private readonly string _sourceTableSchema;
        private readonly int? _minorSchemaVersion;
        private readonly bool _startUseMixedArchiveDbo;
        /// <summary>
        /// Base table columns, read only by the union and archive subquery forms, which need it to
        /// be non-null.
        /// </summary>
        private readonly List<string> _baseTableColumns;

        #region constructors
        public ExpressionStatementBuilder(string sourceTableName, string sourceTableDb, string sourceTableSchema, string startTableName, DbContext dbContext)
            : this(sourceTableName, sourceTableDb, sourceTableSchema, startTableName, null, dbContext)
        {
        }


        public ExpressionStatementBuilder(string sourceTableName, string sourceTableDb, string sourceTableSchema, string startTableName, SPSParameterCollection spsParameters, DbContext dbContext)
            : this(sourceTableName, sourceTableDb, sourceTableSchema, startTableName, spsParameters, null, dbContext, false, null)
        {
        }
        /// <summary>
        /// Takes lock, schema version, archive mode and column lists from the query, so this is the
        /// only public constructor that can turn on the update hint or the archive forms.
        /// </summary>
        public ExpressionStatementBuilder(ExpressionQuery expressionQuery, string startTableName, SPSParameterCollection spsParameters, string joinDisposerAliasName, DbContext dbContext)
            : this(expressionQuery.BaseTableName, expressionQuery.BaseTableDatabase,
                expressionQuery.BaseTableDatabaseSchema, startTableName, spsParameters, joinDisposerAliasName, dbContext,
                expressionQuery.LockForUpdate, expressionQuery.SchemaMinorVersion, expressionQuery.UseMixedArchiveDbo,
                expressionQuery.BaseTableColumns, expressionQuery.ArchivingBaseRelationAttributes)
        {
        }
        #endregion
        /// <summary>
        /// Filled once in the constructor; a non-empty list switches ReInit to the COALESCE
        /// subquery form.
        /// </summary>
        private readonly List<AttributeExpression> _archivingBaseRelationAttributes = new List<AttributeExpression>()
        {
        };
        private ExpressionStatementBuilder(string sourceTableName, string sourceTableDb, string sourceTableSchema, string startTableName, SPSParameterCollection spsParameters, string joinDisposerAliasName, DbContext dbContext, bool useUpdateHint = false, int? minorSchemaVersion = null, bool startUseMixedArchiveDbo = false, List<string> baseTableColumns = null, List<AttributeExpression> archivingBaseRelationAttributes = null)
        {
            _dbContext = dbContext;
            _useUpdateHint = useUpdateHint;
            _spsParameters = spsParameters;
            _startTableName = startTableName;
            _sourceTableName = sourceTableName;
            _sourceTableDb = sourceTableDb;
            _sourceTableSchema = sourceTableSchema;
            _joinDisposerAliasName = joinDisposerAliasName;
            _minorSchemaVersion = minorSchemaVersion;
            _startUseMixedArchiveDbo = startUseMixedArchiveDbo;
            _baseTableColumns = baseTableColumns;
            // A null list counts as empty, which leaves the plain table reference.
            _archivingBaseRelationAttributes.AddRange(archivingBaseRelationAttributes ?? new List<AttributeExpression>());

            ReInit();
        }

        /// <summary>
        /// Can be called again to start over: each call builds a new source fragment, disposer and
        /// visitor and drops the previous ones.
        /// </summary>
        public void ReInit()
        {
            var builder = new StringBuilder();
            // No database prefix is written when none is given or the context is NoAdd; the else
            // branch repeats the same three forms with [db]. in front.
            if (string.IsNullOrEmpty(_sourceTableDb) || _dbContext == DbContext.NoAdd)
            {
                // Mixed mode reads live and archived rows together as a UNION ALL of the dbo and
                // archive tables of the same name, tagging each row with Sys-Archive 0 or 1.
                if (_startUseMixedArchiveDbo)
                {
                    builder.AppendFormat(" (SELECT [{0}],0 as [Sys-Archive] FROM [dbo].[{1}] UNION ALL SELECT [{0}],1 as [Sys-Archive] FROM [archive].[{1}]) AS [{2}] ",
                        string.Join("],[",GetBaseTableColumns),
                        _sourceTableName, _startTableName);
                }
                else
                {
                    if (_archivingBaseRelationAttributes.Count == 0)
                    {
                        builder.AppendFormat(" [{0}].[{1}] AS [{2}] ", _sourceTableSchema, _sourceTableName,
                            _startTableName);
                    }
                    else
                    {
                        // Example with start alias T, base columns a, b, R and one archived
                        // relation column R: SELECT [a],[b] ,COALESCE([Ti].[R],[TR].[inner]) AS
                        // [R] FROM [s].[Tab] as [Ti] LEFT JOIN [archive].[RA] as [TR] ON
                        // [Ti].ID=[TR].[outer] ) AS [T], so the outer query still sees every
                        // column under alias T.
                        builder.AppendFormat(" (SELECT [{0}] {3} FROM [{1}].[{2}] as [{4}i] {5}) AS [{4}]", 
                            string.Join("],[",GetBaseTableColumns),_sourceTableSchema, 
                            _sourceTableName,  GetArchiveCoalesceColumns,
                            _startTableName,    GetArchiveCoalesceJoins);
                    }
                }
            }
            else
            {
                if (_startUseMixedArchiveDbo)
                {
                    builder.AppendFormat(" (SELECT [{0}],0 as [Sys-Archive] FROM [{1}].[dbo].[{2}] UNION ALL SELECT [{0}],1 as [Sys-Archive] FROM [{1}].[archive].[{2}]) AS [{3}] ",
                        string.Join("],[",GetBaseTableColumns),
                        _sourceTableDb, _sourceTableName, _startTableName);
                }
                else
                {
                    if (_archivingBaseRelationAttributes.Count == 0)
                    {
                    builder.AppendFormat(" [{0}].[{1}].[{2}] AS [{3}] ", _sourceTableDb, _sourceTableSchema,
                        _sourceTableName, _startTableName);
                    }
                    else
                    {
                        // Same layout as the schema-only subquery, with the database name ahead of
                        // the schema.
                        builder.AppendFormat(" (SELECT [{0}] {4} FROM [{1}].[{2}].[{3}] as [{5}i] {6}) AS [{5}]", 
                            string.Join("],[",GetBaseTableColumns),
                            _sourceTableDb, _sourceTableSchema, _sourceTableName, GetArchiveCoalesceColumns, _startTableName,    GetArchiveCoalesceJoins);
                    }
                }
            }
            // Appended after the alias, whichever source form was written.
            if (_useUpdateHint)
            {
                builder.Append(" with (xlock) ");
            }
            // The source text is handed to the disposer together with the start table name.
            _joinDisposer = new JoinDisposer(builder, _startTableName, _dbContext);
            if (!string.IsNullOrEmpty(_joinDisposerAliasName))
            {
                _joinDisposer.Alias = _joinDisposerAliasName;
            }

            // The visitor can resolve only this one alias; the collection is keyed by Alias,
            // case-insensitively.
            var joinDisposerAliasTable = new JoinDisposerAliasTable
            {
                _joinDisposer
            };
            // FabricBuilderSql picks the 2016, the 2017-and-later or the default visitor from the
            // engine's SQL compatibility level.
            _columnExpressionVisitor = FabricBuilderSql.CreateForBaseExpression(joinDisposerAliasTable, _spsParameters, _minorSchemaVersion);
            _columnExpressionVisitor.BaseTableSchema = _sourceTableSchema;
        }

        /// <summary>
        /// Adds one LEFT JOIN per archived relation attribute to its archive table, aliased as
        /// start name plus column name and matched on the base row ID against that table's outer
        /// column; the database prefix follows the same rule as ReInit.
        /// </summary>
        private string GetArchiveCoalesceJoins
        {
            get => " LEFT JOIN " + string.Join(" LEFT JOIN ",
                       _archivingBaseRelationAttributes.Select(a =>
                           (string.IsNullOrEmpty(_sourceTableDb) || _dbContext == DbContext.NoAdd
                               ? ""
                               : $"[{_sourceTableDb}].") +
                           $"[archive].[{a.FirstArchivingInnerObjectAttributeDbTableName}] as [{_startTableName + a.ObjectAttribute.DbColumnName}] ON [{_startTableName}i].ID=[{(_startTableName + a.ObjectAttribute.DbColumnName)}].[outer] "));
        }

        /// <summary>
        /// Starts with a comma so it can follow the plain column list; for each attribute it takes
        /// the base value, falls back to the joined archive table's inner column and keeps the
        /// column name as the alias.
        /// </summary>
        private string GetArchiveCoalesceColumns
        {
            get => ",COALESCE(" + string.Join(",COALESCE(", _archivingBaseRelationAttributes.Select(a=>
                       "[" + _startTableName + 
                       "i].[" + a.ObjectAttribute.DbColumnName + 
                       "],[" + (_startTableName+a.ObjectAttribute.DbColumnName) + "].[inner]) AS ["+
                       a.ObjectAttribute.DbColumnName+
                       "]"));
        }

        /// <summary>
        /// Columns replaced by COALESCE are removed so each appears only once in the subquery
        /// select list.
        /// </summary>
        private IEnumerable<string> GetBaseTableColumns => _baseTableColumns.Except(
            _archivingBaseRelationAttributes.Select(a => a.ObjectAttribute.DbColumnName));

        public void BuildStatement(BaseExpression expression, StringBuilder builder)
        {
            BuildStatement(expression, builder, Secured.Not);
        }

        /// <summary>
        /// Writes into the caller's builder, so statement text builds up there across calls.
        /// </summary>
        public void BuildStatement(BaseExpression expression, StringBuilder builder, Secured secure)
        {
            _columnExpressionVisitor.ColumnSqlBuilder = builder;
            _columnExpressionVisitor.Secured = secure;

            // A null expression writes nothing but Secured is still reset.
            if (expression != null)
            {
                // A restricted expression is written as NULL without being visited, so its
                // contents never reach the SQL.
                if (expression.Restricted)
                {
                    builder.Append(" NULL ");
                }
                else
                {
                    expression.AcceptVisitor(_columnExpressionVisitor);
                }
            }
            // Reset after rendering so the shared visitor is left unsecured between calls.
            _columnExpressionVisitor.Secured = Secured.Not;
        }

        public StringBuilder BuildStatement(BaseExpression expression)
        {
            return BuildStatement(expression, Secured.Not);
        }

        /// <summary>
        /// Renders into a fresh builder but uses the same visitor and disposer as every other call.
        /// </summary>
        public StringBuilder BuildStatement(BaseExpression expression, Secured secure)
        {
            var stringBuilder = new StringBuilder();
            BuildStatement(expression, stringBuilder, secure);
            return stringBuilder;
        }

        public JoinDisposer JoinDisposer => _joinDisposer;

        public StringBuilder JoinStringBuilder => _joinDisposer.JoinStringBuilder;

    }
}
