/*
 * Turns function expressions of a query tree into T-SQL text. Each Visit overload writes a
 * function call, aggregate, CAST, IN list, CASE or correlated subquery into the ColumnSqlBuilder
 * of the shared column visitor, changing that visitor's state in place. Arguments are read from
 * the current OperatorExpression supplied by the base visitor and handed back to the same column
 * visitor, so nested expressions recurse through it. Bindable values go into the
 * SPSParameterCollection and only the returned parameter name is written. Subqueries are built
 * with a second builder, and their pieces are assembled afterwards so that joins found while
 * visiting can be placed after FROM.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using talnerex.SPS.DataLayer.Configuration;
using talnerex.SPS.DataLayer.Contracts.Configuration;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Query.Format;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    /// <summary>
    /// Writes only into the column visitor's builder and returns nothing. The SQL therefore depends
    /// on the builder's current contents, and callers must visit parts in the order they should
    /// appear.
    /// </summary>
    internal class BuilderSqlForFunctionExpressionType : FunctionExpressionTypeVisitor
    {
        /// <summary>
        /// Shared with the base visitor. Every argument is rendered by calling AcceptVisitor with
        /// this object, so its ColumnSqlBuilder and AppendAsParameter flag are mutated by both
        /// classes.
        /// </summary>
        private readonly BuilderSqlForBaseExpression _columnExpressionVisitor;
        /// <summary>
        /// May be null; the current-user and GUID-list paths then fall back to inline text or the
        /// plain IN list instead of bound parameters.
        /// </summary>
        private readonly SPSParameterCollection _spsParameters;

        /// <summary>
        /// The same column visitor is passed to the base constructor and kept here, so both sides
        /// work on one builder.
        /// </summary>
        internal BuilderSqlForFunctionExpressionType(BuilderSqlForBaseExpression columnExpressionVisitor, SPSParameterCollection spsParameters)
            : base(columnExpressionVisitor)
        {
            _columnExpressionVisitor = columnExpressionVisitor;
            _spsParameters = spsParameters;
        }

        public override void Visit(CastFunctionExpressionType expressionType)
        {
            // A non-null builder means the expression carries format information, and the whole
            // CAST text is produced by FormatInfo instead of the switch below.
            IFormatExpressionBuilder formatExpressionBuilder = BuilderSqlForFormatExpression.GetFormatExpressionBuilder(expressionType,
                _columnExpressionVisitor);

            if (formatExpressionBuilder == null)
            {
                _columnExpressionVisitor.ColumnSqlBuilder.Append(" CAST(");
                AppendParameter(FirstParameter);
                // Only three target types are handled: IntType, BoolType and StringType. Any other
                // target type throws after " CAST(" and the operand have already been appended,
                // which leaves the builder half-written.
                switch (expressionType.CastType)
                {
                    // Both integer and boolean targets map to INT, so a cast to bool yields a
                    // number rather than a BIT.
                    case AttributeType.IntType:
                    case AttributeType.BoolType:
                        _columnExpressionVisitor.ColumnSqlBuilder.Append(" AS INT");
                        break;
                    case AttributeType.StringType:
                        // A GUID in its standard hyphenated text form is exactly 36 characters.
                        // All other sources get the 4000-character NVARCHAR maximum.
                        if (FirstParameter.AttributeType == AttributeType.GuidType)
                        {
                            _columnExpressionVisitor.ColumnSqlBuilder.Append(" AS NVARCHAR(36)");
                        }
                        else
                        {
                            _columnExpressionVisitor.ColumnSqlBuilder.Append(" AS NVARCHAR(4000)");
                        }
                        break;
                    default:
                        //Hier wird ein CAST für einen Typ ausgeführt, der noch nicht vorhanden ist.
                        throw new SQLConnectorException(typeof(BuilderSqlForFunctionExpressionType), "CastCastTypeUnknown");
                }
                _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
                return;
            }
            // Reached only when a format builder exists; the plain CAST branch above has already
            // returned.
            expressionType.FormatInfo.CreateExpression(formatExpressionBuilder);
        }

        public override void Visit(CoalesceFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" COALESCE(");
            // Writes all parameters in their stored order, separated by ", ". For REPLACE with
            // three arguments this yields " REPLACE(a, b, c) ".
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(ReverseFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" REVERSE(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(PatIndexFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" PATINDEX(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(LeftFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" LEFT(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(LenFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" LEN(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(LTrimFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" LTRIM(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(ReplaceFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" REPLACE(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(RightFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" RIGHT(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(RTrimFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" RTRIM(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(SubStringFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" SUBSTRING(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(DateAddFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" DATEADD(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(DateDiffFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" DATEDIFF(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(DatePartFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" DATEPART(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(ExistsFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" EXISTS(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(GetDateFunctionExpressionType expressionType)
        {
            // Emits the UTC server time, not the local server time.
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" GETUTCDATE()");
        }

        public override void Visit(NewIDFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" NEWID()");
        }

        public override void Visit(IsNullFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" ISNULL(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(AbsFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" ABS(");
            AppendCommaSeperatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(CurrentUserIDFunctionExpressionType expressionType)
        {
            // With a parameter collection, the id is bound as a UNIQUEIDENTIFIER and the name
            // returned by Add is written in place of the value.
            if (_spsParameters != null)
            {
                _columnExpressionVisitor.ColumnSqlBuilder.Append(
                    _spsParameters.Add(SqlDbType.UniqueIdentifier, SecurityHelper.GetCurrentUserFragmentId));
            }
            else
            {
                // Without a parameter collection, the id is written as a quoted literal inside the
                // SQL text.
                _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat(" '{0}' ", SecurityHelper.GetCurrentUserFragmentId);
            }
        }

        public override void Visit(InteractiveUserIDFunctionExpressionType expressionType)
        {
            // Always inlined as a quoted literal, whether or not a parameter collection exists.
            _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat(" '{0}' ", SecurityHelper.GetInteractiveUserFragmentId);
        }

        /// <summary>
        /// InFunctionExpressionType
        /// </summary>
        /// <param name="expressionType"></param>
        public override void Visit(InFunctionExpressionType expressionType)
        {
            // Returns either a bound parameter name (one GUID) or a SELECT over a temporary #IDs
            // table (several GUIDs). It returns null when the list is written inline, so the two
            // branches below produce different shapes.
            string temporaryTableName = PrepareInExpression(expressionType);

            // Bound form: only the first parameter is rendered as the tested value, followed by "
            // IN (" and the parameter name or sub-select.
            if (temporaryTableName != null)
            {
                AppendParameter(expressionType.ContainingFunctionExpression.Parameter[0]);
                _columnExpressionVisitor.ColumnSqlBuilder.Append(" IN (");
                _columnExpressionVisitor.ColumnSqlBuilder.Append(temporaryTableName);
            }
            else
            {
                // Inline form: GetDelimiter puts " IN (" after the first parameter and ", "
                // between the rest, e.g. "x IN (a, b, c" before the closing parenthesis.
                AppendSeperatedParameters(", ", " IN (");
            }

            // Restores the flag that PrepareInExpression may have cleared for multi-literal lists,
            // so later expressions are not affected by this IN.
            _columnExpressionVisitor.AppendAsParameter = true;
            _columnExpressionVisitor.ColumnSqlBuilder.Append(")");
        }

        public override void Visit(CaseSimpleFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" CASE ");
            // CASE parts are joined with single spaces and no special separator, so the parameters
            // must already contain their WHEN/THEN/ELSE text in order.
            AppendSeperatedParameters(" ", null);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" END ");
        }

        public override void Visit(CaseSearchFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" CASE ");
            AppendSeperatedParameters(" ", null);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" END ");
        }

        public override void Visit(NotInFunctionExpressionType expressionType)
        {
            // NotIn is passed as an InFunctionExpressionType, so it shares the same GUID-list and
            // flag handling as IN.
            string temporaryTableName = PrepareInExpression(expressionType);

            if (temporaryTableName != null)
            {
                AppendParameter(expressionType.ContainingFunctionExpression.Parameter[0]);
                _columnExpressionVisitor.ColumnSqlBuilder.Append(" NOT IN (");
                _columnExpressionVisitor.ColumnSqlBuilder.Append(temporaryTableName);
            }
            else
            {
                AppendSeperatedParameters(", ", " NOT IN (");
            }

            _columnExpressionVisitor.AppendAsParameter = true;
            _columnExpressionVisitor.ColumnSqlBuilder.Append(")");
        }

        /// <summary>
        /// In-Funktion Performance
        /// </summary>
        /// <param name="expressionType"></param>
        /// <returns></returns>
        private string PrepareInExpression(InFunctionExpressionType expressionType)
        {
            string temporaryTableName = null;
            // Non-literal lists (such as subqueries) skip all of this and return null, leaving
            // AppendAsParameter unchanged.
            if (expressionType.IsLiteralList)
            {
                // The list becomes a bound parameter either when it has more literals than the
                // configured limit and all of them are GUIDs or GUID lists, or when its first
                // literal is itself a GUID list. Every literal
                // on this path is cast to Guid, so a literal that is neither a GUID nor a GUID
                // list throws an InvalidCastException.
                if ((expressionType.LiteralList.Length > DataLayerConfigurationManager.QueryOptimization.GuidListAutoParametrization &&
                     expressionType.LiteralList.All(l => l.AttributeType == AttributeType.GuidType || l.AttributeType == AttributeType.GuidTypeList)) ||
                    (expressionType.LiteralList.Length > 0 && expressionType.LiteralList[0].AttributeType == AttributeType.GuidTypeList))
                {
                    // Without a parameter collection nothing is bound, the method returns null,
                    // and the caller writes the literals inline.
                    if (_spsParameters != null)
                    {
                        string parameterName;
                        // Total number of GUIDs across all literals. A GUID-list literal counts as
                        // its element count, so one list holding five GUIDs plus two single GUIDs
                        // gives 7.
                        int idCount = 0;

                        foreach (LiteralExpression literalExpression in expressionType.LiteralList)
                        {
                            if (literalExpression.AttributeType == AttributeType.GuidTypeList)
                            {
                                idCount += (literalExpression.ParameterValue as IEnumerable<Guid>).Count();
                            }
                            else
                            {
                                idCount++;
                            }
                        }
                        // Keeps the last GUID seen. It is only used when idCount is 1, in which
                        // case it is the only GUID.
                        Guid singleGuid = Guid.Empty;

                        // The list id is the parameter key, so a list already registered, for
                        // example by an earlier visit of the same expression, reuses its parameter
                        // instead of adding a second one.
                        if (!_spsParameters.Contains(expressionType.LiteralListID))
                        {
                            StringBuilder guids = new StringBuilder();
                            foreach (LiteralExpression literalExpression in expressionType.LiteralList)
                            {
                                if (literalExpression.AttributeType == AttributeType.GuidTypeList)
                                {
                                    foreach (Guid guid in (literalExpression.ParameterValue as IEnumerable<Guid>))
                                    {
                                        // The "B" format wraps each GUID in braces. The values are
                                        // concatenated with no separator, so the braces are what
                                        // delimit them inside the string.
                                        guids.Append(guid.ToString("B"));
                                        singleGuid = guid;
                                    }
                                }
                                else
                                {
                                    guids.Append(((Guid)literalExpression.Value).ToString("B"));
                                    singleGuid = ((Guid)literalExpression.Value);
                                }
                            }
                            // A single GUID is bound directly as UNIQUEIDENTIFIER and compared
                            // with IN (@p). Only several GUIDs need the string and temporary-table
                            // form.
                            if (idCount == 1)
                            {
                                parameterName = _spsParameters.Add(SqlDbType.UniqueIdentifier, singleGuid, expressionType.LiteralListID);
                            }
                            else
                            {
                                // Size -1 makes the NVARCHAR parameter unbounded. Marking it as a
                                // list parameter with the base table schema is what ties it to the
                                // #IDs table named below.
                                parameterName = _spsParameters.Add(SqlDbType.NVarChar, guids.ToString(), expressionType.LiteralListID, -1);
                                _spsParameters.MarkAsListParameter(parameterName, _columnExpressionVisitor.BaseTableSchema);
                            }
                        }
                        else
                        {
                            // Reused parameter: its name is looked up, but idCount was still
                            // computed from the current literals, which decides between the two
                            // result forms.
                            parameterName = _spsParameters.GetParameterName(expressionType.LiteralListID);
                        }


                        if (idCount == 1)
                        {
                            temporaryTableName = parameterName;
                        }
                        else
                        {
                            // Rounds the count up to the next multiple of ten above it: 23 gives
                            // 23 + 10 - 3 = 30, and 20 gives 30 as well. Counts 20 to 29 therefore
                            // produce the same SQL text.
                            var maxSize = idCount + 10 - idCount % 10;

                            // The table name is "#IDs" followed by the parameter name without "@".
                            // For a parameter "@p3" and 7 ids this gives "SELECT TOP 10 ID FROM
                            // #IDsp3".
                            temporaryTableName = $"SELECT TOP {maxSize} ID FROM #IDs{parameterName.Replace("@", "")}";
                        }
                    }
                }

                else if (expressionType.LiteralList.Length > 1)
                {
                    // Several non-GUID literals are written inline as values. The Visit methods
                    // set the flag back to true after the closing parenthesis.
                    _columnExpressionVisitor.AppendAsParameter = false;
                }
                else
                {
                    //anhängen als Parameter
                    _columnExpressionVisitor.AppendAsParameter = true;
                }
            }

            // Null covers every case where no bound parameter or temporary table was created.
            return temporaryTableName;
        }

        public override void Visit(SumFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" SUM(");
            // Aggregates use only the first parameter. FirstParameter throws if the function has
            // none, and any further parameters are ignored.
            FirstParameter.AcceptVisitor(_columnExpressionVisitor);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(MaxFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" MAX(");
            FirstParameter.AcceptVisitor(_columnExpressionVisitor);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(MinFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" MIN(");
            FirstParameter.AcceptVisitor(_columnExpressionVisitor);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(CountFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" COUNT(");
            FirstParameter.AcceptVisitor(_columnExpressionVisitor);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(CountDistinctFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" COUNT(DISTINCT ");
            FirstParameter.AcceptVisitor(_columnExpressionVisitor);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

		public override void Visit(SubQueryFunctionExpressionType expressionType) {
            SubQueryFunctionOperatorExpression subQueryFunctionOperatorExpression = OperatorExpression as SubQueryFunctionOperatorExpression;
            // Combine mode concatenates all subquery rows into one string through FOR XML PATH;
            // see the three virtual methods below.
            bool combine = OperatorExpression is CombineFunctionOperatorExpression;
            // The "A-" prefix keeps the subquery's table alias apart from the plain AliasBaseName,
            // which is assigned to the JoinDisposer's Alias.
            string tableAlias = "A-" + OperatorExpression.AliasBaseName;
            StringBuilder joinExpression = new StringBuilder();
            // Joins needed while visiting the subquery's column, WHERE and ORDER BY parts are
            // collected in joinExpression. That text is appended after FROM only once all parts
            // have been visited.
            var tmpDbContext = new JoinDisposer(joinExpression, tableAlias, DbContext.Add);
            tmpDbContext.Alias = OperatorExpression.AliasBaseName;
            // The alias table holds the outer visitor's aliases plus the new subquery context, so
            // expressions inside the subquery can refer to both the outer and the inner table.
            JoinDisposerAliasTable joinDisposerAliasTable = new JoinDisposerAliasTable { _columnExpressionVisitor.JoinDisposerAliasTable, tmpDbContext };
		    var query = FabricBuilderSql.CreateForBaseExpression(joinDisposerAliasTable, _spsParameters);
		    // A fresh builder keeps the subquery pieces out of the outer SQL until they are
		    // assembled in the right order below.
		    query.ColumnSqlBuilder = new StringBuilder();

            query.Secured = _columnExpressionVisitor.Secured;
            // Parameter 1 is the selected column. Parameter 2 is the optional WHERE condition and
            // parameter 3 the optional ORDER BY.
            OperatorExpression.Parameter[1].AcceptVisitor(query);
			string columnSql = query.ColumnSqlBuilder.ToString();

            if (combine)
            {
                // The control-character stripping is applied around the column before it is placed
                // into the FOR XML select.
                columnSql = GetColumnSqlForCombine(columnSql);
            }

            string whereSql = null;
            if (OperatorExpression.Parameter[2] != null)
            {
                // The builder is cleared and reused for each piece. The column text was already
                // copied into columnSql, so resetting Length here loses nothing.
                query.ColumnSqlBuilder.Length = 0;
                query.ColumnSqlBuilder.Append(" WHERE ");
                OperatorExpression.Parameter[2].AcceptVisitor(query);
                whereSql = query.ColumnSqlBuilder.ToString();
            }

            StringBuilder orderByprefix = new StringBuilder();
            StringBuilder createOrderBy = new StringBuilder();
            bool paged = false;

            if (OperatorExpression.Parameter[3] != null)
            {
                // A non-null parameter 3 that is not an OrderByExpression is ignored.
                var orderBy = OperatorExpression.Parameter[3] as OrderByExpression;
                if (orderBy != null)
                {
                    orderByprefix.Append(" ORDER BY ");

                    int x = 0;
                    foreach (ColumnOrder orderDefinition in orderBy.Columns)
                    {
                        query.ColumnSqlBuilder.Length = 0;
                        orderDefinition.BaseExpression.AcceptVisitor(query);
                        if (x != 0)
                            orderByprefix.Append(",");
                        // Each sort expression becomes an extra column of the inner select. With
                        // alias "A-T", the first adds ", expr as [A-TOrder0]" and the outer ORDER
                        // BY then sorts by [A-TOrder0].
                        createOrderBy.AppendFormat(", {0} as [{1}Order{2}]", query.ColumnSqlBuilder, tableAlias, x);
                        orderByprefix.AppendFormat("[{0}Order{1}] {2}", tableAlias, x, orderDefinition.Order);
                        x++;
                    }

                    // A non-zero Count turns the ordering into paging, e.g. Start 20 and Count 10
                    // give "OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY".
                    if (orderBy.Count != 0)
                    {
                        orderByprefix.AppendFormat(" OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", orderBy.Start, orderBy.Count);
                        paged = true;
                    }
                }
            }

            string top = "";
			// TOP 1 is used only for a scalar subquery: not inside EXISTS, not in combine mode,
			// and only when UseTopClause is set.
			if (!subQueryFunctionOperatorExpression.IsUsedInExists && !combine && subQueryFunctionOperatorExpression.UseTopClause) {
				top = "TOP 1";
            }

            if (combine)
            {
                _columnExpressionVisitor.ColumnSqlBuilder.Append(GetPreSelectSqlForCombine());
            }

            if (createOrderBy.Length > 0)
            {
                // With ordering the shape is " (SELECT TOP 1 [A-TBase] FROM (SELECT TOP 1 col AS
                // [A-TBase], ...". When paged, the inner TOP is left out because OFFSET/FETCH
                // limits the rows instead.
                _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat(" (SELECT {3} [{0}Base] FROM (SELECT {4} {1} AS [{0}Base]{2}", tableAlias, columnSql, createOrderBy, top, paged ? "" : top);
            }
            else
            {
                _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat("(SELECT {1} {0}", columnSql, top);
            }

            // The table is always written fully qualified as database, schema and table, followed
            // by the subquery alias.
            _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat(" FROM [{0}].[{1}].[{2}] [{3}] ",
                expressionType.DBTableDatabase,
                expressionType.DBTableDatabaseSchema,
                expressionType.DBTableName,
                tableAlias
            );
            // Must come after the FROM clause and before WHERE; the joins were collected while the
            // other parts were visited.
            _columnExpressionVisitor.ColumnSqlBuilder.Append(joinExpression);

            if (OperatorExpression.Parameter[2] != null)
            {
                _columnExpressionVisitor.ColumnSqlBuilder.Append(whereSql);
            }

		    // The ORDER BY belongs to the inner derived table, which is closed and named
		    // "[alias]Inner" here.
		    if (orderByprefix.Length > 0) {
				_columnExpressionVisitor.ColumnSqlBuilder.Append(orderByprefix);
				_columnExpressionVisitor.ColumnSqlBuilder.AppendFormat(") [{0}Inner]", tableAlias);
            }
            
            if (combine)
            {
                // This closes the "(SELECT" opened above and starts the .value call. The final " )
                // " below then closes that call.
                _columnExpressionVisitor.ColumnSqlBuilder.Append(GetEndingSqlForCombine());
            }

            // Closes the subquery opened by "(SELECT" (or the .value call in combine mode).
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" ) ");
		}

        /// <summary>
        /// Derived builders can override this and the next two methods to change how combine mode
        /// wraps the subquery; by default nothing is written in front of it.
        /// </summary>
        protected virtual string GetPreSelectSqlForCombine()
        {
            return String.Empty;
        }

        protected virtual string GetEndingSqlForCombine()
        {
            // The usual T-SQL idiom for joining the row values into one NVARCHAR(MAX) string.
            // Together with the closing " ) " it yields "(SELECT ... FOR XML PATH(''),
            // TYPE).value('.','NVARCHAR(MAX)' )".
            return " FOR XML PATH(''), TYPE).value('.','NVARCHAR(MAX)'";
        }

        /// <summary>
        /// Wraps the column in 28 nested REPLACE calls, each removing one listed character. The
        /// number of "REPLACE(" openings must equal the number of ",NCHAR(n),N'')" closings, so a
        /// character is added or removed by changing both lists.
        /// </summary>
        protected virtual string GetColumnSqlForCombine(string columnSql)
        {
            //Characters would be converted into &#xHHHH; by XML transformation
            //Special characters
            //NCHAR(1)          N'&#x0001;'
            //NCHAR(2)          N'&#x0002;'
            //NCHAR(3)          N'&#x0003;'
            //NCHAR(4)          N'&#x0004;'
            //NCHAR(5)          N'&#x0005;'
            //NCHAR(6)          N'&#x0006;'
            //NCHAR(7)          N'BEL'
            //NCHAR(8)          N'&#x0008;'
            //NCHAR(11)         N'&#x000B;'
            //NCHAR(12)         N'FF'
            //NCHAR(14)         N'SO'
            //NCHAR(15)         N'SI'
            //NCHAR(16)         N'DLE'
            //NCHAR(17)         N'DC1'
            //NCHAR(18)         N'DC2'
            //NCHAR(19)         N'DC3'
            //NCHAR(20)         N'DC4'
            //NCHAR(21)         N'&#x0015;'
            //NCHAR(22)         N'SYN'
            //NCHAR(23)         N'ETB'
            //NCHAR(24)         N'CAN'
            //NCHAR(25)         N'EM'
            //NCHAR(26)         N'SUB'
            //NCHAR(27)         N'ESC'
            //NCHAR(28)         N'&#x001C;'
            //NCHAR(29)         N'&#x001D;'
            //NCHAR(30)         N'&#x001E;'
            //NCHAR(31)         N'&#x001F;'
            return "REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(" +
                   "REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(" +
                   "REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(" +
                   "REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(" +
                   "REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(" +
                   "REPLACE(REPLACE(REPLACE(" +
                   columnSql +
                   ",NCHAR(1),N''),NCHAR(2),N''),NCHAR(3),N''),NCHAR(4),N''),NCHAR(5),N''),NCHAR(6),N''),NCHAR(7),N''),NCHAR(8),N''),NCHAR(11),N''),NCHAR(12),N''),NCHAR(14),N''),NCHAR(15),N''),NCHAR(16),N''),NCHAR(17),N''),NCHAR(18),N''),NCHAR(19),N''),NCHAR(20),N''),NCHAR(21),N''),NCHAR(22),N''),NCHAR(23),N''),NCHAR(24),N''),NCHAR(25),N''),NCHAR(26),N''),NCHAR(27),N''),NCHAR(28),N''),NCHAR(29),N''),NCHAR(30),N''),NCHAR(31),N'')";
        }

        /// <exception cref="SQLConnectorException">FirstParameter</exception>
        private BaseExpression FirstParameter
        {
            get
            {
                // Valid only while the current OperatorExpression is a function with at least one
                // non-null first parameter. Each failure throws a different SQLConnectorException
                // key.
                var functionOperatorExpression = OperatorExpression as FunctionOperatorExpression;
                if (functionOperatorExpression == null || functionOperatorExpression.Parameter.Count == 0)
                {
                    //Die erste Operation ist kein FunctionOperatorExpression, oder die Funktion hat keine Parameter.
                    throw new SQLConnectorException(typeof(BuilderSqlForFunctionExpressionType), "InvalidFunctionOperator");
                }
                BaseExpression baseExpression = functionOperatorExpression.Parameter[0];
                if (baseExpression == null)
                {
                    //Der erste Parameter der Funktion ist leer.
                    throw new SQLConnectorException(typeof(BuilderSqlForFunctionExpressionType), "InvalidFirstParameter");
                }
                return baseExpression;
            }
        }

        private void AppendCommaSeperatedParameters()
        {
            AppendSeperatedParameters(", ", null);
        }

        private void AppendSeperatedParameters(string delimiter, string specialDelimiterAfterFirstParameter)
        {
            var functionOperatorExpression = OperatorExpression as FunctionOperatorExpression;
            if (functionOperatorExpression == null)
            {
                throw new SQLConnectorException(typeof(BuilderSqlForFunctionExpressionType), "InvalidOperatorExpression");
            }
            // Parameters are visited in index order. A null entry here is not checked the way
            // FirstParameter checks its first one.
            for (int i = 0; i < functionOperatorExpression.Parameter.Count; i++)
            {
                BaseExpression baseExpression = functionOperatorExpression.Parameter[i];

                // The separator is written before each parameter, so the first one gets none and
                // no separator trails the last.
                _columnExpressionVisitor.ColumnSqlBuilder.Append(GetDelimiter(i, delimiter, specialDelimiterAfterFirstParameter));
                AppendParameter(baseExpression);
            }
        }

        private void AppendParameter(BaseExpression parameter)
        {
            parameter.AcceptVisitor(_columnExpressionVisitor);
        }

        private string GetDelimiter(int position, string delimiter, string specialDelimiterAfterFirstParameter)
        {
            bool useSpecialDelimiter = specialDelimiterAfterFirstParameter != null && specialDelimiterAfterFirstParameter.Length > 0;
            // Position 1 is the slot just before the second parameter. For IN this yields "a IN
            // (b, c"; without a special delimiter, every position after 0 uses the plain
            // delimiter.
            if (position == 1 & useSpecialDelimiter) return specialDelimiterAfterFirstParameter;
            if (position > 0) return delimiter;
            return "";
        }
    }
}
