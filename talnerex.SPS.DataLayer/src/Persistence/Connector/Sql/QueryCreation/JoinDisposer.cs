/*
 * Builds the JOIN text of a SQL statement from a tree of attribute and join expressions and
 * appends it to a StringBuilder shared with the caller. It records, under each expression's full
 * name, either the alias the target was joined under or, for a leaf, a bracketed column reference.
 * Callers pass each expression together with its parent, and the parent must be incorporated
 * first, because a child's alias and join number come from the parent's registered entry. Explicit
 * join conditions are rendered by a visitor from FabricBuilderSql, which uses two nested disposers
 * aliased L and R that write into the same builder. Flags on the expression choose between a
 * direct n:1 join, a link-table path for many-to-many, a structure-table path for parent/child
 * navigation, and archive-plus-dbo unions.
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    using System.Collections.Generic;
    using System.Text;
    using Query;

    /// <summary>
    /// Appends JOIN clauses to a shared builder and maps each full attribute name to the alias it
    /// was joined under. A name that is already registered is never joined twice.
    /// </summary>
    class JoinDisposer
    {
        /// <summary>
        /// Holds one entry per full attribute name. Joined attributes store their table alias and a
        /// per-parent join counter, and leaves store a column reference. The presence of an entry
        /// is also what prevents a second join.
        /// </summary>
        private readonly Dictionary<string, JoinProperties> _attributeJoinTable;
        /// <summary>
        /// Not owned by this instance. The caller and the nested L/R disposers append to the same
        /// builder, so the text follows the order of calls.
        /// </summary>
        private readonly StringBuilder _joinStringBuilder;
        /// <summary>
        /// The alias that top-level expressions hang off. It is the prefix of their aliases, for
        /// example [Base-1], and of the column references of top-level leaves.
        /// </summary>
        private readonly string _startTableName;
        private string _alias;
        /// <summary>
        /// Counts only joins without a parent. It starts at 0, so the first top-level join is
        /// numbered 1.
        /// </summary>
        private int _joinCount;
        /// <summary>
        /// Decides whether table names get a database prefix. Add qualifies them and any other
        /// value leaves them unqualified.
        /// </summary>
        private readonly DbContext _dbContext;

        public JoinDisposer(StringBuilder joinStringBuilder, string startTableName, DbContext dbContext)
        {
            _joinStringBuilder = joinStringBuilder;
            _startTableName = startTableName;
            _joinCount = 0;
            // Keys are compared case-insensitively, so names that differ only in case share one
            // join.
            _attributeJoinTable = new Dictionary<string, JoinProperties>(System.StringComparer.InvariantCultureIgnoreCase);
            _alias = "Base";
            _dbContext = dbContext;
        }

        public string Alias
        {
            get => _alias;
            set => _alias = value;
        }

        #region IncorporateAttributeExpression
        /// <summary>
        /// The parent, when given, must already be registered, because both leaf column references
        /// and join aliases are read from its entry. Incorporating a name that is already
        /// registered changes nothing.
        /// </summary>
        public void IncorporateAttributeExpression(AttributeExpression attributeExpression, IJoinExpression parentAttributeExpression, Secured secured)
        {            
            // The full name is computed once and cached on the expression. A later call reuses it
            // even if a different parent is passed.
            if (attributeExpression.FullAttributeName == null)
            {
                BuildFullAttributeName(attributeExpression, parentAttributeExpression);                
            }
            // The name is already known, so nothing is appended and the earlier alias is reused.
            if (_attributeJoinTable.ContainsKey(attributeExpression.FullAttributeName))
            {
                return;
            }
            // A leaf attribute needs no join. Only its column reference on the previous table is
            // recorded.
            if (attributeExpression.ChildExpression == null)
            {
                BuildSQLColumnName(attributeExpression, parentAttributeExpression);
                return;
            }

            // A non-leaf attribute is joined and registered under a new alias, so its children can
            // chain from that alias.
            AddToJoinList(attributeExpression, parentAttributeExpression, secured);
        }
        #endregion          

        #region IncorporateJoinExpression
        /// <summary>
        /// Unlike an attribute, an explicit join expression has no leaf case. It is always joined,
        /// and its ON text is rendered from its JoinCondition.
        /// </summary>
        internal void IncorporateJoinExpression(JoinExpression expression, IJoinExpression previousParentAttribute, Secured secured)
        {
            if (expression.FullAttributeName == null)
            {
                BuildFullAttributeName(expression, previousParentAttribute);
            }
            if (_attributeJoinTable.ContainsKey(expression.FullAttributeName))
            {
                return;
            }

            AddToJoinList(expression, previousParentAttribute, secured);
        }

        /// <summary>
        /// With archive union, the target becomes a derived table of archive plus dbo rows. UNION
        /// drops rows that are duplicated across the two.
        /// </summary>
        private string GetOuterTableExpression(IJoinExpression expression)
        {
            // Only an attribute expression can carry the archive flags. A plain join expression
            // always gets the schema-qualified table.
            if (expression is AttributeExpression attr && attr.NeedsArchiveUnion && attr.OuterTableHasArchiveSchema)
            {

                // Both halves select the same OuterBaseTableColumns list, so the UNION has
                // matching columns. The archive half and the dbo half both use the inner database
                // prefix.
                return "\r\n(SELECT [" + string.Join("],[", attr.OuterBaseTableColumns) + "]\r\n\tfrom " + GetInnerDb(attr) +
                       "[Archive].[" + expression.OuterTableName + "]\r\nUNION\r\n\tSELECT [" +
                       string.Join("],[", attr.OuterBaseTableColumns) + "]\r\n\tfrom " + GetInnerDb(attr) + "dbo.[" +
                       expression.OuterTableName + "]" +
                       "\r\n)";
            }

            // Example: in the Add context with OuterDb "Main", schema "dbo" and name "Order", this
            // gives [Main].[dbo].[Order]. In any other context it gives [dbo].[Order].
            return GetOuterDb(expression) + "[" + expression.OuterTableSchema + "].[" + expression.OuterTableName +
                   "]";
        }

        /// <summary>
        /// Yields the link table of a many-to-many relation, or a union of its archive and dbo
        /// rows.
        /// </summary>
        private string GetInnerTableExpression(AttributeExpression expression)
        {
            if (expression.NeedsArchiveUnion && expression.FirstInnerHasArchiveSchema)
            {

                // The archive half renames its [Outer] and [Inner] columns to the dbo column names
                // so the UNION lines up. The archive table name comes from
                // FirstArchivingInnerObjectAttributeDbTableName and the dbo name from
                // FirstInnerObjectAttributeDbTableName.
                return "\r\n(SELECT [Outer] [" + expression.FirstInnerObjectAttributeDbColumnName + "], [Inner] [" + expression.SecondInnerObjectAttributeDbColumnName + "]\r\n\tfrom " + GetInnerDb(expression) +
                       "[Archive].[" + expression.FirstArchivingInnerObjectAttributeDbTableName + "]\r\nUNION\r\n\tSELECT [" +
                       expression.FirstInnerObjectAttributeDbColumnName + "], ["+ expression.SecondInnerObjectAttributeDbColumnName + "]\r\n\tfrom " + GetInnerDb(expression) + "dbo.[" +
                       expression.FirstInnerObjectAttributeDbTableName + "]" +
                       "\r\n)";
            }

            return GetInnerDb(expression) + "[" + expression.InnerTableSchema + "].[" + expression.InnerTable +
                   "]";
        }

        private void AddToJoinList(JoinExpression expression, IJoinExpression parentAttributeExpression, Secured secured)
        {
            // The SQL comment carries the join name so it can be traced in the generated
            // statement.
            _joinStringBuilder.AppendFormat("\n/*{0}*/", expression.JoinName);
            // The number is drawn before any text is written, so the alias in the AS clause and
            // the registered alias carry the same number.
            int joinCount = JoinCountInc(expression, parentAttributeExpression);
            string sqlValueColumnName = GetSqlColumnName(expression, parentAttributeExpression);

            AppendJoinStatement(expression);
            var outerTableName = PreviousTableName(expression, parentAttributeExpression);
            // Example: previous table Base and number 2, with a left join, give " LEFT JOIN
            // [Db].[dbo].[X] AS [Base-2] ON ", and the condition text follows.
            _joinStringBuilder.AppendFormat("{0} AS [{1}-{2}] ON ", GetOuterTableExpression(expression), outerTableName, joinCount);

            // L is bound to the previous table and R to the newly joined alias, so the join
            // condition can refer to either side.
            var leftJoinDisposer = new JoinDisposer(_joinStringBuilder, outerTableName, DbContext.Add)
            {
                Alias = "L"
            };
            // Both nested disposers use DbContext.Add whatever this instance's context is. R
            // starts from the new alias, for example Base-2, and L starts from the previous table.
            var rightJoinDisposer = new JoinDisposer(_joinStringBuilder, outerTableName + "-" + joinCount, DbContext.Add)
            {
                Alias = "R"
            };
            var joinDisposerAliasTable = new JoinDisposerAliasTable
            {
                rightJoinDisposer,
                leftJoinDisposer
            };

            // No parameter collection or schema minor version is passed. The visitor class depends
            // on the engine's SqlCompatibilityLevel.
            var visitorBuilderSqlForBaseExpression = FabricBuilderSql.CreateForBaseExpression(joinDisposerAliasTable);
            // Sending the visitor's output to the shared builder puts the condition directly after
            // the "ON " written above.
            visitorBuilderSqlForBaseExpression.ColumnSqlBuilder = _joinStringBuilder;
            // The join condition is rendered without read security.
            visitorBuilderSqlForBaseExpression.Secured = Secured.Not;
            expression.JoinCondition.AcceptVisitor(visitorBuilderSqlForBaseExpression);

            // Registered only after the ON text is written. A child then uses this alias and
            // counts its own joins from 0.
            _attributeJoinTable.Add(expression.FullAttributeName, new JoinProperties(outerTableName + "-" + joinCount, null) );

        }

        /// <summary>
        /// Returns null when the name has not been computed or registered yet. For a leaf the value
        /// is the reference built in BuildSQLColumnName, for example [Base-1].[Name].
        /// </summary>
        public string GetSQLColumnName(AttributeExpression attributeExpression)
        {
            if (attributeExpression.FullAttributeName != null &&
                _attributeJoinTable.ContainsKey(attributeExpression.FullAttributeName))
                return _attributeJoinTable[attributeExpression.FullAttributeName].SqlColumnName;
            return null;
        }

        /// <summary>
        /// Writable from outside. Setting it to k makes the next top-level join be numbered k+1.
        /// </summary>
        public int JoinCount
        {
            get => _joinCount;
            set => _joinCount = value;
        }

        public StringBuilder JoinStringBuilder => _joinStringBuilder;

        public string StartTableName => _startTableName;

        #endregion

        #region private methods
        /// <summary>
        /// Records a leaf as a column on the table reached so far. No JOIN text is written.
        /// </summary>
        private void BuildSQLColumnName(AttributeExpression attributeExpression, IJoinExpression parentAttributeExpression)
        {
            // A virtual relation end has no column to read, so using it as a leaf is rejected.
            if (attributeExpression.AttributeValueType == Schema.AttributeType.VirtualRelationEnd)
            {
                throw new SQLConnectorException(typeof(JoinDisposer), "EndAttributeVirtual",  attributeExpression.FullAttributeName);
            }

            JoinProperties joinProperties;
            if (attributeExpression.IsNMAttribute)
            {
                // A many-to-many leaf reads from the link-table alias, not from the target alias.
                joinProperties = new JoinProperties("[" + PreviousNMTableName(attributeExpression, parentAttributeExpression) + "].[" + attributeExpression.SQLAttributeName + "]");
            }
            else if (attributeExpression.AttributeType == AttributeType.Asterisk && attributeExpression.AttributeName == "*")
            {
                // Kept unbracketed so it selects every column. This needs both the Asterisk type
                // and the literal name "*".
                joinProperties = new JoinProperties("*");
            }
            else
            {
                // Example: a parent registered as Base-1 and SQLAttributeName Name give
                // [Base-1].[Name]. Without a parent the start table is used, for example
                // [Base].[Name].
                joinProperties = new JoinProperties("[" + PreviousTableName(attributeExpression, parentAttributeExpression) + "].[" + attributeExpression.SQLAttributeName + "]");
            }
            // Dictionary.Add would throw on a duplicate, but both callers check ContainsKey first.
            _attributeJoinTable.Add(attributeExpression.FullAttributeName, joinProperties);
        }

        /// <summary>
        /// Yields the column on the previous table whose value the join matches, for example
        /// [Base].[OwnerId].
        /// </summary>
        private string GetSqlColumnName(IJoinExpression attributeExpression, IJoinExpression parentAttributeExpression)
        {
            var prevTableName = PreviousTableName(attributeExpression, parentAttributeExpression);
            return string.Format("[{0}].[{1}]", prevTableName, attributeExpression.SQLAttributeName);
        }

        private void AddToJoinList(AttributeExpression attributeExpression, IJoinExpression parentAttributeExpression, Secured secured)
        {
            _joinStringBuilder.AppendFormat("\n/*{0}*/", attributeExpression.JoinName);
            // Many-to-many with role Undefined or RightSide goes through the link table. Every
            // other case, including LeftSide, is joined as a direct n:1.
            if (attributeExpression.ObjectRelationType == ObjectRelationType.ManyToMany && (attributeExpression.AttributeRelationRole == AttributeRelationRole.Unknown || attributeExpression.AttributeRelationRole == AttributeRelationRole.RightSide))
            {
                AddNMToJoinList(attributeExpression, parentAttributeExpression, secured);
            }
            else
            {
                AddNOneToJoinList(attributeExpression, parentAttributeExpression, secured);
            }
        }

        /// <summary>
        /// Joins the target directly, or through the structure table when AddStructureParent or
        /// AddStructureChild is set, and registers it as [&lt;outer&gt;-&lt;n&gt;].
        /// </summary>
        private void AddNOneToJoinList(AttributeExpression attributeExpression, IJoinExpression parentAttributeExpression, Secured secured)
        {
            // All three values come from the same parent entry. Only the first call changes state,
            // because it advances that entry's counter.
            int joinCount = JoinCountInc(attributeExpression, parentAttributeExpression);
            string sqlValueColumnName = GetSqlColumnName(attributeExpression, parentAttributeExpression);
            string outerTableName = PreviousTableName(attributeExpression, parentAttributeExpression);

            if (!attributeExpression.AddStructureParent && !attributeExpression.AddStructureChild)
            {
                // Adds the archive link table under the alias "<outer>-<n>o", for example
                // [Base-2o]. Its [inner] value stands in when the base column is NULL.
                if (attributeExpression.NeedsArchiveRelationCoalesce)
                {
                    _joinStringBuilder.Append(
                        $" LEFT JOIN [archive].[{attributeExpression.FirstArchivingInnerObjectAttributeDbTableName}] AS [{outerTableName}-{joinCount}o]" +
                            $" ON [{outerTableName}].ID=[{outerTableName}-{joinCount}o].[outer] ");
                }
            }

            AppendJoinStatement(attributeExpression);
            if (!attributeExpression.AddStructureParent && !attributeExpression.AddStructureChild)
            {
                // Example: outer Base, number 1, value column [Base].[OwnerId] and
                // SecondOuterSqlAttributeName ID give "... AS [Base-1] ON [Base].[OwnerId] =
                // [Base-1].[ID]". With the archive coalesce, the left side becomes
                // COALESCE([Base].[OwnerId],[Base-1o].[inner]).
                _joinStringBuilder.AppendFormat("{0} AS [{1}-{4}] ON {2} = [{1}-{4}].[{3}] ",
                    GetOuterTableExpression(attributeExpression),
                    outerTableName,
                    attributeExpression.NeedsArchiveRelationCoalesce
                        ? $"COALESCE({sqlValueColumnName},[{outerTableName}-{joinCount}o].[inner])"
                        : sqlValueColumnName,
                    attributeExpression.SecondOuterSqlAttributeName,
                    joinCount);
                if (Security.SecurityHelper.NeedsReadSecurity(attributeExpression, secured))
                {
                }
            }
            else
            {
                // Parent: the structure table [<outer>-<n>-X] is matched on the current child
                // object id, and then the target is matched on that row's Parent.
                if (attributeExpression.AddStructureParent)
                {
                    // Example: outer Base and number 3 give [Base-3-X] ON
                    // [Base].[Expression-Objectid] = [Base-3-X].ChildObjectId.
                    _joinStringBuilder.AppendFormat("{0}[{1}].[{2}] AS [{3}-{4}-X] " +
                        "ON [{3}].[Expression-Objectid] = [{3}-{4}-X].ChildObjectId",
                        GetOuterDb(attributeExpression),
                        attributeExpression.StructureTableSchemaName, attributeExpression.StructureTableName,
                        outerTableName, joinCount);
                    // The second join uses the same join type as the first. A left join therefore
                    // keeps rows that have no structure row.
                    AppendJoinStatement(attributeExpression);
                    _joinStringBuilder.AppendFormat("{0}[{1}].[{2}] AS [{3}-{4}] " +
                        "ON [{3}-{4}].[ID] = [{3}-{4}-X].Parent",
                        GetOuterDb(attributeExpression),
                        attributeExpression.OuterTableSchema, attributeExpression.OuterTableName,
                        outerTableName, joinCount);
                }
                // Child: the reverse direction. X rows whose Parent is the current ID lead to the
                // target through ChildObjectId.
                if (attributeExpression.AddStructureChild)
                {
                    _joinStringBuilder.AppendFormat("{0}[{1}].[{2}] AS [{3}-{4}-X] " +
                        "ON [{3}].[ID] = [{3}-{4}-X].[Parent] ",
                        GetOuterDb(attributeExpression),
                        attributeExpression.StructureTableSchemaName, attributeExpression.StructureTableName,
                        outerTableName, joinCount);
                    AppendJoinStatement(attributeExpression);
                    // The target alias is [<outer>-<n>], the same as in the direct case, so
                    // children chain from it in the same way.
                    _joinStringBuilder.AppendFormat("{0}[{1}].[{2}] AS [{3}-{4}] " +
                        "ON [{3}-{4}].[Expression-Objectid] = [{3}-{4}-X].ChildObjectId",
                        GetOuterDb(attributeExpression),
                        attributeExpression.OuterTableSchema, attributeExpression.OuterTableName,
                        outerTableName, joinCount);
                }
            }

            // Registered under one alias whichever route was taken, so leaves and children need
            // not know how the target was reached.
            _attributeJoinTable.Add(attributeExpression.FullAttributeName, new JoinProperties(outerTableName + "-" + joinCount, null));
        }

        /// <summary>
        /// Emits two joins. The link table comes in as [&lt;outer&gt;NM-&lt;n&gt;] and the target
        /// as [&lt;outer&gt;MN-&lt;n&gt;]. Both names are stored so leaves and children can pick
        /// either one.
        /// </summary>
        private void AddNMToJoinList(AttributeExpression attributeExpression, IJoinExpression parentAttributeExpression, Secured secured)
        {
            int joinCount = JoinCountInc(attributeExpression, parentAttributeExpression);
            string sqlValueColumnName = GetSqlColumnName(attributeExpression, parentAttributeExpression);
            string outerTableName = PreviousTableName(attributeExpression, parentAttributeExpression);

            AppendJoinStatement(attributeExpression);
            // Example: outer Base, number 1 and value column [Base].[ID] give "... AS [BaseNM-1]
            // ON [Base].[ID] = [BaseNM-1].[<FirstInnerSqlAttributeName>]".
            _joinStringBuilder.AppendFormat(
                "{0} AS [{1}NM-{3}] ON {4} = [{1}NM-{3}].[{2}] ",
                GetInnerTableExpression(attributeExpression),
                outerTableName, attributeExpression.FirstInnerSqlAttributeName,
                joinCount, sqlValueColumnName
            );

            // The second join gets its own comment marker, so both joins can be traced in the
            // generated statement.
            _joinStringBuilder.AppendFormat("\n/*{0}*/", attributeExpression.JoinName);
            AppendJoinStatement(attributeExpression);

            // Links the target to the link table through SecondInnerSqlAttributeName on the link
            // side and SecondOuterSqlAttributeName on the target side. Example: [BaseNM-1].[B] =
            // [BaseMN-1].[ID].
            _joinStringBuilder.AppendFormat(
                "{0} AS [{4}MN-{3}] ON [{4}NM-{3}].[{2}] = [{4}MN-{3}].[{1}] ",
                GetOuterTableExpression(attributeExpression),
                attributeExpression.SecondOuterSqlAttributeName, attributeExpression.SecondInnerSqlAttributeName,
                joinCount, outerTableName
            );
            
            var sqlTableName = outerTableName + "MN-" + joinCount;
            var sqlNMTableName = outerTableName + "NM-" + joinCount;

            // A child of this attribute chains from the target alias, and an NM leaf of it reads
            // from the link-table alias.
            _attributeJoinTable.Add(attributeExpression.FullAttributeName, new JoinProperties(sqlTableName, sqlNMTableName));
        }

        /// <summary>
        /// Databases are qualified only in the Add context. NoAdd relies on the connection's
        /// current database.
        /// </summary>
        private string GetOuterDb(IJoinExpression attributeExpression)
        {
            // Only the Add context qualifies names, giving for example "[Main].". The empty result
            // leaves the name unqualified.
            if (_dbContext == DbContext.Add)
            {
                return "[" + attributeExpression.OuterDb + "].";
            }

            return "";
        }

        private string GetInnerDb(AttributeExpression attributeExpression)
        {
            if (_dbContext == DbContext.Add)
            {
                return "[" + attributeExpression.InnerDb + "].";
            }

            return "";
        }

        /// <summary>
        /// Writes only the keyword, with spaces around it. The table expression and the ON text are
        /// appended by the caller.
        /// </summary>
        private void AppendJoinStatement(IJoinExpression attributeExpression)
        {
            switch (attributeExpression.JoinType)
            {
                // An unspecified join type is treated as a LEFT JOIN.
                case JoinType.Undefined:
                case JoinType.LeftJoin:
                    _joinStringBuilder.Append(" LEFT JOIN ");
                    break;
                case JoinType.RightJoin:
                    _joinStringBuilder.Append(" RIGHT JOIN ");
                    break;
                // Every join type other than Undefined, LeftJoin and RightJoin produces an INNER
                // JOIN.
                default:
                    _joinStringBuilder.Append(" INNER JOIN ");
                    break;
            }
        }

        /// <summary>
        /// Top-level joins count on this disposer from 1. Child joins count on the parent's
        /// JoinProperties from 0, so aliases are unique per parent. A parent that is not registered
        /// makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private int JoinCountInc(IJoinExpression attributeExpression, IJoinExpression parentAttributeExpression)
        {
            // Every top-level join advances the disposer counter, including a join that fails
            // later.
            if (parentAttributeExpression == null)
            {
                _joinCount++;
                return _joinCount;
            }
            if (parentAttributeExpression.FullAttributeName == null)
            {
                throw new SQLConnectorException(typeof(JoinDisposer), "FullAttributeNameIsNull", attributeExpression.FullAttributeName);
            }
            JoinProperties joinProperties = _attributeJoinTable[parentAttributeExpression.FullAttributeName];
            // Catches an entry that is registered with a null value. A missing key throws earlier.
            if (joinProperties == null)
            {
                throw new SQLConnectorException(typeof(JoinDisposer), "SqlJoinPropertiesNotfound", parentAttributeExpression.FullAttributeName);
            }
            return joinProperties.JoinCountInc();
        }

        /// <summary>
        /// Without a parent the result is the start table, for example "Base". With a parent it is
        /// the SqlTableName stored for the parent, for example "Base-1", "BaseMN-1" or a nested
        /// "Base-1-2".
        /// </summary>
        private string PreviousTableName(IJoinExpression attributeExpression, IJoinExpression parentAttributeExpression)
        {
            if (parentAttributeExpression == null)
                return _startTableName;
            if (parentAttributeExpression.FullAttributeName == null)
            {
                throw new SQLConnectorException(typeof(JoinDisposer), "FullAttributeNameIsNullPreviousTableName", attributeExpression.FullAttributeName);
            }
            JoinProperties joinProperties = _attributeJoinTable[parentAttributeExpression.FullAttributeName];
            if (joinProperties == null)
            {
                throw new SQLConnectorException(typeof(JoinDisposer), "SqlJoinPropertiesNotFoundPreviousTableName", parentAttributeExpression.FullAttributeName);
            }
            return joinProperties.SqlTableName;
        }

        /// <summary>
        /// Returns the link-table alias that AddNMToJoinList stored for the parent, for example
        /// "BaseNM-1". A top-level leaf has no link table, so it throws.
        /// </summary>
        private string PreviousNMTableName(AttributeExpression attributeExpression, IJoinExpression parentAttributeExpression)
        {
            if (parentAttributeExpression == null)
            {
                throw new SQLConnectorException(typeof(JoinDisposer), "PreviousNMTableNameBaseAttribute", attributeExpression.FullAttributeName);
            }
            if (parentAttributeExpression.FullAttributeName == null)
            {
                throw new SQLConnectorException(typeof(JoinDisposer), "PreviousNMTableNameParentAttribute", attributeExpression.FullAttributeName);
            }
            JoinProperties joinProperties = _attributeJoinTable[parentAttributeExpression.FullAttributeName];
            if (joinProperties == null)
            {
                throw new SQLConnectorException(typeof(JoinDisposer), "PreviousNMTableNameJoinProperties", parentAttributeExpression.FullAttributeName);
            }
            return joinProperties.SqlNMTableName;
        }
        /// <summary>
        /// Example: no parent, AliasBaseName "Base", LeftJoin, UniqueJoinName "Owner", leaf gives
        /// "Base.&gt;()Owner.value". LeftJoin omits JoinName, while the other types include it in
        /// the brackets.
        /// </summary>
        private void BuildFullAttributeName(IJoinExpression attributeExpression, IJoinExpression parentAttributeExpression)
        {
            // Example: parent "Base.>()Owner", join type Inner, JoinName "J", UniqueJoinName
            // "Addr" and no child give "Base.>()Owner.=(J)Addr.value". The same attribute reached
            // through another join type or join name therefore gets its own entry and join.
            var attributeNameBuilder = new StringBuilder();
            if (parentAttributeExpression == null)
            {
                attributeNameBuilder.Append(attributeExpression.AliasBaseName);
            }
            else
            {
                attributeNameBuilder.Append(parentAttributeExpression.FullAttributeName);
            }
            switch (attributeExpression.JoinType)
            {
                case JoinType.LeftJoin:
                    attributeNameBuilder.Append(".>()");
                    break;
                case JoinType.RightJoin:
                    attributeNameBuilder.Append(".<(");
                    attributeNameBuilder.Append(attributeExpression.JoinName);
                    attributeNameBuilder.Append(")");
                    break;
                default:
                    attributeNameBuilder.Append(".=(");
                    attributeNameBuilder.Append(attributeExpression.JoinName);
                    attributeNameBuilder.Append(")");
                    break;
            }

            // ".value" marks a leaf. A joined attribute and a leaf of the same name therefore get
            // different keys.
            attributeNameBuilder.Append(attributeExpression.UniqueJoinName);
            if (attributeExpression.ChildExpression == null)
            {
                attributeNameBuilder.Append(".value");
            }
            // Written back onto the expression. Later calls and the dictionary lookups all use
            // this string.
            attributeExpression.FullAttributeName = attributeNameBuilder.ToString();
        }
        #endregion
    }
}
