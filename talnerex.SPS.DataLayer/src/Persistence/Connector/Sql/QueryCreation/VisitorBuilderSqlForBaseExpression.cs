/*
 * Turns a query expression tree into SQL text by double dispatch. Each Visit overload appends its
 * fragment to the shared ColumnSqlBuilder and recurses into its children, so the output follows a
 * left-to-right walk of the tree. Literals are either written inline or registered in
 * SpsParameters, and the name that collection returns is written in their place. Attribute and
 * join nodes are reported to their entry in the JoinDisposerAliasTable, together with the
 * enclosing parent expression, which is saved and restored around each descent. Function nodes go
 * to a separate function visitor that receives this builder, security nodes expand into EXISTS
 * checks against access views, and a depth counter rejects trees nested beyond 1900 counted
 * levels.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using AttributeType = talnerex.SPS.DataLayer.Query.AttributeType;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    /// <summary>
    /// Visitor for building the SQL select statement for the given expression. 
    /// </summary>
    public class VisitorBuilderSqlForBaseExpression : BaseExpressionVisitor
    {
        /// <summary>
        /// Upper bound for _stackDepth; one counted visit beyond it makes CheckStackDepthAdd throw,
        /// turning very deep recursion into a query error.
        /// </summary>
        private const int MaxStackDepth = 1900;
        /// <summary>
        /// Current nesting of counted visits; every CheckStackDepthAdd is matched by a
        /// CheckStackDepthSub on the normal return path, so the counter is back at zero after a
        /// complete walk.
        /// </summary>
        private int _stackDepth;

        /// <summary>
        /// Gets or sets the database schema for the base table.
        /// </summary>
        /// <value>The database schema for the base table.</value>
        public string BaseTableSchema { get; set; }

        /// <summary>
        /// Passed unchanged to every function visitor created by Visit(FunctionOperatorExpression)
        /// and by the overrides in the derived builders.
        /// </summary>
        protected readonly int? SchemaVersionMinor;

        /// <summary>
        /// Initializes a new instance of the <see cref="VisitorBuilderSqlForBaseExpression"/> class.
        /// </summary>
        /// <param name="joinDisposerAliasTable">The join disposer alias table.</param>
        /// <param name="spsParameters">The sps parameter in which all used query parameter are collected.</param>
        /// <param name="schemaVersionMinor">The database schema version minor</param>
        internal VisitorBuilderSqlForBaseExpression(JoinDisposerAliasTable joinDisposerAliasTable, SPSParameterCollection spsParameters, int? schemaVersionMinor = null)
        {
            SchemaVersionMinor = schemaVersionMinor;
            _previousParentAttribute = null;
            SpsParameters = spsParameters;
            // A null table is replaced by an empty one, so the Contains checks below never meet
            // null; with an empty table nothing is incorporated and leaf attributes fall back to
            // their bracketed SQL name.
            _joinDisposerAliasTable = joinDisposerAliasTable ?? new JoinDisposerAliasTable();
            // Defaults: join disposers receive Secured.Not, and literals become parameters
            // whenever a parameter collection exists.
            _secured = Connector.Secured.Not;
            _appendAsParameter = true;
        }

        /// <summary>
        /// SpsParameters
        /// </summary>
        public SPSParameterCollection SpsParameters { get; private set; }

        /// <summary>
        /// Handed to the join disposer with every incorporated join or attribute expression.
        /// </summary>
        private Secured _secured;
        internal Secured Secured
        {
            get { return _secured; }
            set { _secured = value; }
        }

        /// <summary>
        /// When false, literals are written inline unless the literal itself is flagged
        /// ExplicitParameter.
        /// </summary>
        private bool _appendAsParameter;
        /// <summary>
        /// Gets or sets a value indicating whether [append as parameter].
        /// </summary>
        /// <value><c>true</c> if [append as parameter]; otherwise, <c>false</c>.</value>
        public bool AppendAsParameter
        {
            get { return _appendAsParameter; }
            set { _appendAsParameter = value; }
        }

        /// <summary>
        /// Receives all appended SQL; the constructor does not create it, so it must be assigned
        /// before the first Visit call that writes output.
        /// </summary>
        private StringBuilder _columnSqlBuilder;
        /// <summary>
        /// Gets or sets the column SQL builder.
        /// </summary>
        /// <value>The column SQL builder.</value>
        public StringBuilder ColumnSqlBuilder
        {
            get { return _columnSqlBuilder; }
            set { _columnSqlBuilder = value; }
        }
        /// <summary>
        /// Contains the JoinExpression instance of the parent of the current visited attribute expression.
        /// It is used to decide wether an outer join is necessary or not.
        /// </summary>
        private IJoinExpression _previousParentAttribute;

        /// <summary>
        /// Keyed by AliasBaseName; an entry receives the join context and supplies the column name
        /// for its attributes.
        /// </summary>
        private readonly JoinDisposerAliasTable _joinDisposerAliasTable;
        internal JoinDisposerAliasTable JoinDisposerAliasTable
        {
            get { return _joinDisposerAliasTable; }
        }

        #region BaseExpressionVisitor Members

        /// <summary>
        /// Visits the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The visited expression</returns>
        public override BaseExpression Visit(LiteralExpression expression)
        {
            // A null expression returns null without changing the depth counter or the output.
            if (expression == null) return null;
            CheckStackDepthAdd();
            // Null-typed literals are always written as the NULL keyword, never as a parameter.
            if (expression.AttributeType == AttributeType.Null)
            {
                _columnSqlBuilder.Append("NULL");
            }
            else if (expression.IsParameter && SpsParameters != null && (_appendAsParameter || expression.ExplicitParameter))
            {
                // Parameters need IsParameter, an existing collection, and either
                // AppendAsParameter or ExplicitParameter; the DbType comes from the .NET type
                // mapped from the attribute type, and the result of Add is appended instead of the
                // value.
                _columnSqlBuilder.Append(SpsParameters.Add(
                    SqlConnectorCreator.GetDbTypeForDotnetType(BaseExpression.GetAttributeTypeDotNetType(expression.AttributeType)),
                    expression.ParameterValue, expression.AttributeLength));
            }
            else
            {
                // Inline strings get only the N prefix and no quote from this method, while GUIDs
                // get a single quote before and after the value.
                if (expression.AttributeType == AttributeType.StringType)
                {
                    _columnSqlBuilder.Append("N");
                }
                else if (expression.AttributeType == AttributeType.GuidType)
                {
                    _columnSqlBuilder.Append("'");
                }

                if (expression.AttributeType == AttributeType.DateType)
                {
                    // Dates are written as a yyyyMMdd HH:mm:ss string cast to datetime;
                    // milliseconds are dropped because only Year through Second are formatted.
                    var date = (DateTime)expression.Value;
                    _columnSqlBuilder.AppendFormat("CAST('{0:0000}{1:00}{2:00} {3:00}:{4:00}:{5:00}' AS datetime)",
                                            date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
                }
                else
                {
                    // Any other type is appended through StringBuilder.Append(object), which uses
                    // the value's ToString().
                    _columnSqlBuilder.Append(expression.Value);
                }

                if (expression.AttributeType == AttributeType.GuidType)
                {
                    _columnSqlBuilder.Append("'");
                }
            }
            CheckStackDepthSub();
            return expression;
        }

        /// <summary>
        /// Visits the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The visited expression</returns>
        public override BaseExpression Visit(BinaryOperatorExpression expression)
        {
            if (expression == null) return null;
            CheckStackDepthAdd();
            // Every other binary node is wrapped in parentheses, so the SQL keeps the grouping of
            // the tree: Multiply(Plus(a, b), c) becomes ((a + b) * c). Then stays bare because it
            // sits after WHEN, where WHEN (x THEN y) would not parse.
            if (expression.OperatorType != OperatorType.Then) // ELSE must have no Brackets!
            {
                _columnSqlBuilder.Append("(");
            }
            // Output order is left operand, operator, right operand; a missing side is skipped,
            // leaving only the operator text.
            if (expression.LeftExpression != null) expression.LeftExpression.AcceptVisitor(this);
            // Each OperatorType accepts only its listed subtypes. Any other combination throws
            // OperatorSubtypeForBinaryExpression with both values, and an unlisted operator type
            // throws UnknownOperatorTypeBinaryExpression.
            switch (expression.OperatorType)
            {
                case OperatorType.PlusMinus:
                    {
                        switch (expression.BinaryOperatorSubType)
                        {
                            case BinaryOperatorSubType.Plus:
                                _columnSqlBuilder.Append(" + ");
                                break;
                            case BinaryOperatorSubType.Minus:
                                _columnSqlBuilder.Append(" - ");
                                break;
                            case BinaryOperatorSubType.Multiply:
                                _columnSqlBuilder.Append(" * ");
                                break;
                            case BinaryOperatorSubType.Divide:
                                _columnSqlBuilder.Append(" / ");
                                break;
                            case BinaryOperatorSubType.Modulo:
                                _columnSqlBuilder.Append(" % ");
                                break;
                            default:
                                throw new SQLConnectorException(typeof(VisitorBuilderSqlForBaseExpression), "OperatorSubtypeForBinaryExpression",
                                    expression.BinaryOperatorSubType, expression.OperatorType);
                        }
                    }
                    break;
                // AND and OR ignore the subtype.
                case OperatorType.LogicalAnd:
                    _columnSqlBuilder.Append(" AND ");
                    break;
                case OperatorType.LogicalOr:
                    _columnSqlBuilder.Append(" OR ");
                    break;
                // Pairs with the WHEN prefix written by the unary visitor: When(Then(cond, value))
                // yields WHEN cond THEN value.
                case OperatorType.Then:
                    _columnSqlBuilder.Append(" THEN ");
                    break;
                case OperatorType.Logical:
                    switch (expression.BinaryOperatorSubType)
                    {
                        case BinaryOperatorSubType.Like:
                            _columnSqlBuilder.Append(" LIKE ");
                            break;
                        default:
                            throw new SQLConnectorException(typeof(VisitorBuilderSqlForBaseExpression), "OperatorSubtypeForBinaryExpression",
                                expression.BinaryOperatorSubType, expression.OperatorType);
                    }
                    break;
                // Bitwise operators map to the T-SQL &, | and ^ operators.
                case OperatorType.Binary:
                    switch (expression.BinaryOperatorSubType)
                    {
                        case BinaryOperatorSubType.BinaryAnd:
                            _columnSqlBuilder.Append(" & ");
                            break;
                        case BinaryOperatorSubType.BinaryOr:
                            _columnSqlBuilder.Append(" | ");
                            break;
                        case BinaryOperatorSubType.BinaryXor:
                            _columnSqlBuilder.Append(" ^ ");
                            break;
                        default:
                            throw new SQLConnectorException(typeof(VisitorBuilderSqlForBaseExpression), "OperatorSubtypeForBinaryExpression",
                                expression.BinaryOperatorSubType, expression.OperatorType);
                    }
                    break;
                case OperatorType.Compare:
                    switch (expression.BinaryOperatorSubType)
                    {
                        case BinaryOperatorSubType.Equal:
                            _columnSqlBuilder.Append(" = ");
                            break;
                        case BinaryOperatorSubType.Greater:
                            _columnSqlBuilder.Append(" > ");
                            break;
                        case BinaryOperatorSubType.GreaterEqual:
                            _columnSqlBuilder.Append(" >= ");
                            break;
                        case BinaryOperatorSubType.Lower:
                            _columnSqlBuilder.Append(" < ");
                            break;
                        case BinaryOperatorSubType.LowerEqual:
                            _columnSqlBuilder.Append(" <= ");
                            break;
                        case BinaryOperatorSubType.UnEqual:
                            _columnSqlBuilder.Append(" <> ");
                            break;
                        default:
                            throw new SQLConnectorException(typeof(VisitorBuilderSqlForBaseExpression), "OperatorSubtypeForBinaryExpression",
                                expression.BinaryOperatorSubType, expression.OperatorType);
                    }
                    break;
                default:
                    throw new SQLConnectorException(typeof(VisitorBuilderSqlForBaseExpression), "UnknownOperatorTypeBinaryExpression", expression.OperatorType);
            }
            if (expression.RightExpression != null) expression.RightExpression.AcceptVisitor(this);
            if (expression.OperatorType != OperatorType.Then) // ELSE must have no Brackets!
            {
                _columnSqlBuilder.Append(")");
            }
            CheckStackDepthSub();
            return expression;
        }

        /// <summary>
        /// Visits the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The visited expression</returns>
        public override BaseExpression Visit(UnaryOperatorExpression expression)
        {
            // The expression and its Expression child must be non-null, because both are
            // dereferenced without a check.
            CheckStackDepthAdd();

            // For null tests the operand is written first; any subtype other than IsNull produces
            // IS NOT NULL.
            if(expression.OperatorType == OperatorType.LogicalIsNull)
            {
                expression.Expression.AcceptVisitor(this);
                if(expression.UnaryOperatorSubType == UnaryOperatorSubType.IsNull)
                    _columnSqlBuilder.Append(" IS NULL ");
                else 
                    _columnSqlBuilder.Append(" IS NOT NULL ");
            }
            else if (expression.OperatorType == OperatorType.Minus)
            {
                // Negation is double-wrapped, so Minus over a - b becomes (-((a - b))) and a
                // following operator cannot bind into it.
                _columnSqlBuilder.Append("(-(");
                expression.Expression.AcceptVisitor(this);
                _columnSqlBuilder.Append("))");
            }
            else
            {

                // Keyword operators are written as a prefix before their single operand, so Not(x)
                // gives NOT x with no parentheses of its own.
                switch (expression.OperatorType)
                {
                    case OperatorType.Else:
                        _columnSqlBuilder.Append(" ELSE ");
                        break;
                    case OperatorType.When:
                        _columnSqlBuilder.Append(" WHEN ");
                        break;
                    case OperatorType.Not:
                        _columnSqlBuilder.Append(" NOT ");
                        break;
                    default:
                        throw new SQLConnectorException(typeof(VisitorBuilderSqlForBaseExpression), "UnknownOperatorTypeUnaryExpression", expression.OperatorType);
                }
                expression.Expression.AcceptVisitor(this);
            }
            CheckStackDepthSub();
            return expression;
        }

        /// <summary>
        /// Visits the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The visited expression</returns>
        public override BaseExpression Visit(FunctionOperatorExpression expression)
        {
            CheckStackDepthAdd();
            // An InsteadOfExpression replaces the function entirely. Otherwise a new function
            // visitor is created for each call and receives this builder, the parameter collection
            // and SchemaVersionMinor.
            if (expression.InsteadOfExpression != null) expression.InsteadOfExpression.AcceptVisitor(this);
            else expression.AcceptVisitor(new VisitorBuilderSqlForFunctionExpressionType(this, SpsParameters, SchemaVersionMinor));
            CheckStackDepthSub();
            return expression;
        }

        /// <summary>
        /// Visits the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The visited expression</returns>
        public override BaseExpression Visit(SecurityFunctionOperatorExpression expression)
        {
            // Only a RequestedObjectName of "*" produces a real check, and any other name yields
            // the constant 1; this method does not use the depth counter.
            if (expression.RequestedObjectName == "*")
            {
                // Users for whom SecurityHelper.IsSecuredUser is false always get 1.
                if (!SecurityHelper.IsSecuredUser)
                {
                    _columnSqlBuilder.Append(" 1 ");
                }
                else if (expression.IsSecurable())
                {
                    // Read access on a securable expression is the constant 1; non-securable
                    // expressions fall through to 0 below.
                    if (expression.CurrentSecuritySubType == CurrentSecuritySubType.Read)
                    {
                        _columnSqlBuilder.Append(" 1 ");
                    }
                    else
                    {
                        string currentUserParameter;
                        // The current user ID is shared as one parameter named CurrentUserID, and
                        // the Contains check stops repeated security nodes in a query from adding
                        // it twice. Without a collection, the ID is written inline as a quoted
                        // literal.
                        if (SpsParameters != null)
                        {
                            if (!SpsParameters.Contains("CurrentUserID"))
                            {
                                SpsParameters.Add(DbType.Guid, SecurityHelper.GetCurrentUserFragmentId, "CurrentUserID", null);
                            }
                            currentUserParameter = SpsParameters.GetParameterName("CurrentUserID");
                        }
                        else
                        {
                            currentUserParameter =
                                string.Format("'{0}'", SecurityHelper.GetCurrentUserFragmentId);
                        }

                        // The result is 1 when an object-level access row for the user matches, or
                        // when a class-level row grants the right for the object's type ID. Write
                        // and Delete differ only in the view and the flag column.
                        if (expression.CurrentSecuritySubType == CurrentSecuritySubType.Write)
                        {
                            // {0} is the ObjectID predicate from GetSecurityObjectIdStatement, {1}
                            // is the user parameter or literal, and {2} is the type ID fragment
                            // from GetTypeIdExpression, all relative to the base-table alias
                            // [T-0].
                            _columnSqlBuilder.AppendFormat(
                                @" CASE WHEN EXISTS(SELECT a1.* FROM [dbo].uvw_PLSC_Access_Write a1 WHERE a1.ObjectID {0} AND a1.UserID={1})
OR EXISTS(SELECT a2.* FROM [dbo].[uvw_PLSC_Access_NoDimensionClass] a2 WHERE a2.UserID={1} AND a2.ObjectTypeID={2} AND a2.WriteAccess=1)
 THEN 1 ELSE 0 END ",
                                GetSecurityObjectIdStatement(expression, "[T-0]"),
                                currentUserParameter,
                                GetTypeIdExpression(expression.ForObjectClass, "[T-0]"));
                        }
                        // This is a separate if rather than an else; a subtype that is neither
                        // Read, Write nor Delete appends nothing.
                        if (expression.CurrentSecuritySubType == CurrentSecuritySubType.Delete)
                        {
                            _columnSqlBuilder.AppendFormat(
                            @" CASE WHEN EXISTS(SELECT a1.* FROM [dbo].uvw_PLSC_Access_Delete a1 WHERE a1.ObjectID {0} AND a1.UserID={1})
OR EXISTS(SELECT a2.* FROM [dbo].[uvw_PLSC_Access_NoDimensionClass] a2 WHERE a2.UserID={1} AND a2.ObjectTypeID={2} AND a2.DeleteAccess=1)
 THEN 1 ELSE 0 END ",
                                GetSecurityObjectIdStatement(expression, "[T-0]"),
                                currentUserParameter,
                                GetTypeIdExpression(expression.ForObjectClass, "[T-0]"));
                        }
                    }
                }
                else
                {
                    // Non-securable targets evaluate to 0.
                    _columnSqlBuilder.Append(" 0 ");
                }
            }
            else
            {
                _columnSqlBuilder.Append(" 1 ");
            }

            return expression;

        }

        private string GetTypeIdExpression(IDataDefinition fragmentClass, string baseAlias)
        {
            // Fallback when no branch matches, including a common-schema class without a TypeID
            // column and a class used in no type.
            string typeId = "NULL";
            // Common-schema classes read the type from the row's own TypeID column under
            // baseAlias.
            if (fragmentClass.HasCommonClassSchema)
            {
                // i.e. function "Is of Type" can result in IDataDefinition with CommonClassSchema true
                if (fragmentClass.AttributeTable.Contains("TypeID"))
                {
                    typeId = baseAlias + ".[TypeID]";
                }
            }
            else if (fragmentClass.DefinedConfigurationItem != null)
            {
                // A class tied to one configuration item, or used in exactly one type, has a fixed
                // type ID, written as a quoted literal.
                typeId = string.Format("'{0}'", fragmentClass.DefinedConfigurationItem.ID);
            }
            else if (fragmentClass.UsedInTypeTable.Count == 1)
            {
                typeId = string.Format("'{0}'", fragmentClass.UsedInTypeTable.First().ID);
            }
            else if (fragmentClass.UsedInTypeTable.Count > 1)
            {
                // With several owning types, the first usage column that is not NULL picks the ID:
                // types A and B give CASE WHEN [T-0].[colA] IS NOT NULL THEN 'A' WHEN [T-0].[colB]
                // IS NOT NULL THEN 'B' ELSE NULL END.
                StringBuilder stringBuilder = new StringBuilder("CASE");
                foreach (IConfigurationItem definition in fragmentClass.UsedInTypeTable)
                {
                    stringBuilder.AppendFormat(" WHEN {0}.[{1}] IS NOT NULL THEN '{2}'", baseAlias,
                                               definition.GetUsedInTypeColumnName(fragmentClass.Name), definition.ID);
                }
                stringBuilder.Append(" ELSE NULL END");
                typeId = stringBuilder.ToString();
            }
            return typeId;
        }
        
        /// <summary>
        /// Visits the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The visited expression</returns>
        public override BaseExpression Visit(JoinExpression expression)
        {
            CheckStackDepthAdd();
            // A join without a matching alias entry is still descended into but is not registered.
            if (_joinDisposerAliasTable.Contains(expression.AliasBaseName))
            {
                _joinDisposerAliasTable[expression.AliasBaseName].IncorporateJoinExpression(
                    expression,
                    _previousParentAttribute,
                    _secured);
            }
            // The parent is saved and restored around the child visit, so nested nodes see this
            // join as their parent while later siblings see the outer one again; the join itself
            // writes no SQL.
            IJoinExpression previousParentAttributeTemp = _previousParentAttribute;
            _previousParentAttribute = expression;
            expression.ChildExpression.AcceptVisitor(this);
            _previousParentAttribute = previousParentAttributeTemp;
            CheckStackDepthSub();
            return expression;
        }

        /// <summary>
        /// Visits the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The visited expression</returns>
        public override BaseExpression Visit(AttributeExpression expression)
        {
            if (expression == null) return null;

            // Raw names are appended verbatim, bypassing join registration and depth counting.
            if (expression.NoSchemaResolve)
            {
                _columnSqlBuilder.Append(expression.AttributeName);
                return expression;
            }

            // A class expression only forwards to its child, which must exist, or
            // ChildOfClassEmpty is thrown.
            if (expression.IsClassExpression)
            {
                if (expression.ChildExpression == null)
                {
                    throw new SQLConnectorException(typeof(VisitorBuilderSqlForBaseExpression), "ChildOfClassEmpty");
                }
                CheckStackDepthAdd();
                expression.ChildExpression.AcceptVisitor(this);
                CheckStackDepthSub();
                return expression;
            }

            // Both leaf and intermediate attributes are registered with their alias entry before
            // anything is written.
            if (_joinDisposerAliasTable.Contains(expression.AliasBaseName))
            {
                _joinDisposerAliasTable[expression.AliasBaseName].IncorporateAttributeExpression(
                    expression,
                    _previousParentAttribute,
                    _secured);
            }

            if (expression.ChildExpression != null)
            {
                // An attribute with a child requires an alias entry; without one,
                // NoJoinDisposerWithChildExpression is thrown.
                if (!_joinDisposerAliasTable.Contains(expression.AliasBaseName))
                    throw new SQLConnectorException(typeof(VisitorBuilderSqlForBaseExpression), "NoJoinDisposerWithChildExpression");

                // Same save and restore of the parent as for joins; no column is written for the
                // intermediate attribute itself.
                IJoinExpression previousParentAttributeTemp = _previousParentAttribute;
                _previousParentAttribute = expression;
                CheckStackDepthAdd();
                expression.ChildExpression.AcceptVisitor(this);
                CheckStackDepthSub();
                _previousParentAttribute = previousParentAttributeTemp;
            }
            else
            {
                // Language-resolved attributes are replaced by the SQL of their
                // LanguageExpression.
                if (expression.DoLanguageResolve)
                {
                    expression.LanguageExpression.AcceptVisitor(this);
                }
                else
                {
                    string columnName;
                    // The alias entry supplies the column reference; without an entry, only the
                    // bracketed SQLAttributeName is written, with no table alias.
                    if (_joinDisposerAliasTable.Contains(expression.AliasBaseName))
                    {
                        columnName = _joinDisposerAliasTable[expression.AliasBaseName].GetSQLColumnName(expression);
                    }
                    else
                    {
                        columnName = "[" + expression.SQLAttributeName + "]";
                    }

                    if (columnName == null)
                    {
                        throw new SQLConnectorException(typeof(VisitorBuilderSqlForBaseExpression), "SQLNameNotSet");
                    }

                    _columnSqlBuilder.Append(columnName);
                }
            }
            return expression;
        }

        #endregion

        /// <summary>
        /// Builds a TypeID filter from the used-in type IDs: two GUIDs give " AND TypeID IN
        /// ('g1','g2') ", each in hyphenated D format, and a null or empty list gives an empty
        /// string.
        /// </summary>
        private string GetSecurityTypeIdStatement(SecurityFunctionOperatorExpression expression)
        {
            var typeIdStmt = new StringBuilder();
            Guid[] usedInTypeIDs = SchemaHelper.GetUsedInTypeIds(expression);
            if (usedInTypeIDs != null && usedInTypeIDs.Length > 0)
            {
                typeIdStmt.Append(" AND TypeID IN (");
                // first suppresses the comma before the first ID.
                bool first = true;
                foreach (var id in usedInTypeIDs)
                {
                    if (!first)
                    {
                        typeIdStmt.Append(",");
                    }
                    first = false;
                    typeIdStmt.AppendFormat("'{0:D}'", id);
                }
                typeIdStmt.Append(") ");
            }
            return typeIdStmt.ToString();
        }

        /// <summary>
        /// Returns the right-hand side of the a1.ObjectID condition in the security CASE
        /// expressions, so the result starts with IN or =.
        /// </summary>
        private string GetSecurityObjectIdStatement(SecurityFunctionOperatorExpression expression, string tableAlias)
        {
            // For language classes, the object ID column is selected from the language-class base
            // table (database, schema, table) where its ID equals the owner column of the row
            // under tableAlias; otherwise the row's own object ID column is compared directly.
            if (SchemaHelper.NeedsLanguageClassQuery(expression))
            {
                return
                    string.Format(
                        " IN (SELECT [{0}] FROM [{1}].[{2}].[{3}] WHERE ID = {4}.[{5}])",
                        SchemaHelper.GetObjectIdColumn(expression),
                        SchemaHelper.GetBaseTableDatabase(expression),
                        SchemaHelper.GetBaseTableDatabaseSchema(expression),
                        SchemaHelper.GetLanguageClassBaseTable(expression),
                        tableAlias,
                        SchemaHelper.GetLanguageClassOwnerColumn(expression));
            }
            else
            {
                return "= " + tableAlias + ".[" + SchemaHelper.GetObjectIdColumn(expression) + "]";
            }
        }

        /// <summary>
        /// Called on entry to counted visits; because the increment comes before the check, the
        /// 1901st nested level throws ASQLExpressionTooComplex.
        /// </summary>
        private void CheckStackDepthAdd()
        {
            _stackDepth++;
            if (_stackDepth > MaxStackDepth)
            {
                throw ExpressionParserException.BuildException("ASQLExpressionTooComplex");
            }
        }


        /// <summary>
        /// Undoes one CheckStackDepthAdd when a counted visit returns.
        /// </summary>
        private void CheckStackDepthSub()
        {
            _stackDepth--;
        }
    }
}
