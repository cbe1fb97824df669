/*
 * Turns a tree of query expressions into T-SQL text by visiting each node and appending its
 * fragment to one StringBuilder, which the caller assigns through ColumnSqlBuilder before
 * visiting. Literals become either parameter names registered in the SPSParameterCollection or
 * inline text, and binary operators wrap their operands in parentheses. Attribute and join nodes
 * are passed to the JoinDisposer stored under their alias base name, which records the join and
 * supplies the qualified column name. While descending into join and attribute children, the
 * visitor keeps the current parent in a field and restores it afterwards, so nested paths are
 * attached to the right parent. Security function nodes expand into a constant 1 or 0, or into
 * CASE WHEN EXISTS subqueries against access views.
 */
using System;
using System.Data;
using System.Text;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using SqlExpression = System.Text.StringBuilder;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
	#region Builder for the expression and its dependents
	/// <summary>
	/// Visitor that writes SQL for one expression tree; it keeps state between calls (parent,
	/// security mode, parameter mode), so one instance should walk one tree at a time.
	/// </summary>
	internal class BuilderSqlForBaseExpression : BaseExpressionVisitor
	{
		/// <summary>
		/// Target of every Visit method; it stays null until ColumnSqlBuilder is set, and the
		/// visits append to it without checking.
		/// </summary>
		SqlExpression _columnSqlBuilder;
		/// <summary>
		/// Join or attribute whose child is being visited, or null at the top level; it is handed
		/// to the JoinDisposer so the nested join can be attached under it.
		/// </summary>
		IJoinExpression _previousParentAttribute;
		readonly JoinDisposerAliasTable _joinDisposerAliasTable;

		/// <summary>
		/// Constructor for Sql builder.
		/// </summary>
		/// <param name="joinDisposerAliasTable">Table which holds the needed JoinDisposer</param>
		/// <param name="spsParameters"></param>
		public BuilderSqlForBaseExpression(JoinDisposerAliasTable joinDisposerAliasTable, SPSParameterCollection spsParameters)
		{
			_previousParentAttribute = null;
			SpsParameters = spsParameters;
			// A null table is replaced by an empty one, so Contains lookups still work and
			// attributes fall back to their bracketed SQL names.
			_joinDisposerAliasTable = joinDisposerAliasTable == null ? new JoinDisposerAliasTable() : joinDisposerAliasTable;
			_secured = Secured.Not;
			_appendAsParameter = true;
		}

		/// <summary>
		/// The schema name where the base table is hold
		/// </summary>
		public string BaseTableSchema { get; set; }

		/// <summary>
		/// When null, literals are always written inline and security subqueries embed the user id
		/// as a quoted string.
		/// </summary>
		internal SPSParameterCollection SpsParameters { get; private set; }

		/// <summary>
		/// Passed unchanged to every IncorporateJoinExpression and IncorporateAttributeExpression
		/// call.
		/// </summary>
		internal Secured Secured { get { return _secured; } set { _secured = value; } }
		Secured _secured;

		/// <summary>
		/// When false, literals are written inline unless the literal itself sets
		/// ExplicitParameter.
		/// </summary>
		public bool AppendAsParameter { get { return _appendAsParameter; } set { _appendAsParameter = value; } }
		bool _appendAsParameter;

		public SqlExpression ColumnSqlBuilder { get { return _columnSqlBuilder; } set { _columnSqlBuilder = value; } }

		public JoinDisposerAliasTable JoinDisposerAliasTable { get { return _joinDisposerAliasTable; } }

		/// <summary>
		/// Internal method to parsing information.
		/// </summary>
		/// <param name="expression"></param>
		public override void Visit(LiteralExpression expression)
		{
			if (expression == null) return;
			// A literal becomes a parameter only if it is flagged as a parameter, a collection
			// exists, and either parameter mode is on or the literal demands it.
			if (expression.IsParameter && SpsParameters != null && (_appendAsParameter || expression.ExplicitParameter))
			{
				// The attribute type is mapped to a .NET type and then to a SqlDbType; the name
				// returned by Add is what goes into the SQL.
				_columnSqlBuilder.Append(SpsParameters.Add(SqlConnectorCreator.GetSqlDbTypeForDOTNETType(BaseExpression.GetAttributeTypeDotNetType(expression.AttributeType)), expression.ParameterValue, expression.AttributeLength));
				return;
			}
			else
			{
				// String values get the N prefix of a Unicode literal; only Guids get quotes added
				// here, opening now and closing after the value.
				if (expression.AttributeType == AttributeType.StringType)
					_columnSqlBuilder.Append("N");
				else if (expression.AttributeType == AttributeType.GuidType)
					_columnSqlBuilder.Append("'");
			}
			if (expression.AttributeType == AttributeType.DateType)
			{
				// Value must be a DateTime here. It is written as yyyyMMdd HH:mm:ss inside a CAST,
				// so fractional seconds are dropped.
				DateTime theDate = (DateTime)expression.Value;
				_columnSqlBuilder.AppendFormat(
					"CAST('{0:0000}{1:00}{2:00} {3:00}:{4:00}:{5:00}' AS datetime)",
					theDate.Year, theDate.Month, theDate.Day, theDate.Hour, theDate.Minute, theDate.Second);
			}
			else
			{
				// Concatenating with an empty string turns a null Value into empty text instead of
				// throwing.
				_columnSqlBuilder.Append("" + expression.Value);
			}
			if (expression.AttributeType == AttributeType.GuidType)
				_columnSqlBuilder.Append("'");
		}

		/// <summary>
		/// Create SQL for BinaryOperatorExpression
		/// </summary>
		/// <param name="expression"></param>
		/// <exception cref="SQLConnectorException">
		/// If the operator type or its subtype is not supported
		/// </exception>
		public override void Visit(BinaryOperatorExpression expression)
		{
			if (expression == null) return;
			// Then is left unparenthesised so that "WHEN cond THEN result" inside a CASE stays
			// valid. For example, Compare/Equal over a and b gives "(a = b)", while Then over the
			// same operands gives "a THEN b".
			if (expression.OperatorType != OperatorType.Then)
				_columnSqlBuilder.Append("(");
			// A null operand is skipped, but its operator is still written.
			if (expression.LeftExpression != null) expression.LeftExpression.AcceptVisitor(this);
			switch (expression.OperatorType)
			{
			case OperatorType.PlusMinus:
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
					// When this throws, the opening parenthesis and the left operand are already
					// in the builder.
					throw new SQLConnectorException(typeof(BuilderSqlForBaseExpression), "OperatorSubtypeForBinaryExpression", expression.BinaryOperatorSubType, expression.OperatorType);
				}
				break;
			case OperatorType.LogicalAnd:
				_columnSqlBuilder.Append(" AND ");
				break;
			case OperatorType.LogicalOr:
				_columnSqlBuilder.Append(" OR ");
				break;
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
					throw new SQLConnectorException(typeof(BuilderSqlForBaseExpression), "OperatorSubtypeForBinaryExpression", expression.BinaryOperatorSubType, expression.OperatorType);
				}
				break;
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
					throw new SQLConnectorException(typeof(BuilderSqlForBaseExpression), "OperatorSubtypeForBinaryExpression", expression.BinaryOperatorSubType, expression.OperatorType);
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
					throw new SQLConnectorException(typeof(BuilderSqlForBaseExpression), "OperatorSubtypeForBinaryExpression", expression.BinaryOperatorSubType, expression.OperatorType);
				}
				break;
			default:
				throw new SQLConnectorException(typeof(BuilderSqlForBaseExpression), "UnknownOperatorTypeBinaryExpression", expression.OperatorType);
			}
			// The right operand is written after the operator, giving infix order for every
			// operator type.
			if (expression.RightExpression != null) expression.RightExpression.AcceptVisitor(this);
			if (expression.OperatorType != OperatorType.Then)
				_columnSqlBuilder.Append(")");
		}

		/// <summary>
		/// Create SQL for UnaryOperatorExpression
		/// </summary>
		/// <param name="expression"></param>
		public override void Visit(UnaryOperatorExpression expression)
		{
			// IS NULL tests are postfix. Any subtype other than IsNull produces IS NOT NULL.
			if (expression.OperatorType == OperatorType.LogicalIsNull)
			{
				expression.Expression.AcceptVisitor(this);
				if (expression.UnaryOperatorSubType == UnaryOperatorSubType.IsNull)
					_columnSqlBuilder.Append(" IS NULL ");
				else _columnSqlBuilder.Append(" IS NOT NULL ");
				return;
			}
			else if (expression.OperatorType == OperatorType.Minus)
			{
				// Negation is double-wrapped, so operand x becomes "(-(x))" and keeps its sign
				// inside larger arithmetic.
				_columnSqlBuilder.Append("(-(");
				expression.Expression.AcceptVisitor(this);
				_columnSqlBuilder.Append("))");
				return;
			}
			// Else, When and Not are prefix keywords without parentheses. For example, Not over an
			// Equal node gives " NOT (a = b)".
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
				throw new SQLConnectorException(typeof(BuilderSqlForBaseExpression), "UnknownOperatorTypeUnaryExpression", expression.OperatorType);
			}
			expression.Expression.AcceptVisitor(this);
		}

		/// <summary>
		/// Create SQL for FunctionOperatorExpression
		/// </summary>
		/// <param name="expression"></param>
		public override void Visit(FunctionOperatorExpression expression)
		{
			// A replacement expression takes precedence. Otherwise a separate function visitor,
			// given this builder and the parameters, writes the function.
			if (expression.InsteadOfExpression != null)
				expression.InsteadOfExpression.AcceptVisitor(this);
			else expression.AcceptVisitor((FunctionExpressionTypeVisitor)new BuilderSqlForFunctionExpressionType(this, SpsParameters));
		}

		/// <summary>
		/// Create SQL for SecurityFunctionOperatorExpression
		/// </summary>
		/// <param name="expression"></param>
		public override void Visit(SecurityFunctionOperatorExpression expression)
		{
			// Only the "*" object name produces a security check; any other name evaluates to 1.
			if (expression.RequestedObjectName == "*")
			{
				// Users who are not secured always get 1.
				if (!SecurityHelper.IsSecuredUser)
				{
					_columnSqlBuilder.Append(" 1 ");
				}
				else if (expression.IsSecurable())
				{
					// Read access is granted as a constant 1 without a subquery.
					if (expression.CurrentSecuritySubType == CurrentSecuritySubType.Read)
					{
						_columnSqlBuilder.Append(" 1 ");
					}
					else
					{
						string userIdFragment;
						if (SpsParameters != null)
						{
							// The CurrentUserID parameter is added once per collection, and later
							// security nodes reuse its name.
							if (!SpsParameters.Contains("CurrentUserID"))
							{
								SpsParameters.Add(SqlDbType.UniqueIdentifier, SecurityHelper.GetCurrentUserFragmentId, "CurrentUserID", null);
							}
							userIdFragment = SpsParameters.GetParameterName("CurrentUserID");
						}
						else
						{
							userIdFragment = string.Format("'{0}'", SecurityHelper.GetCurrentUserFragmentId);
						}

						// Write and Delete build the same CASE over different views and access
						// flags. A subtype other than Read, Write or Delete appends nothing at
						// all.
						if (expression.CurrentSecuritySubType == CurrentSecuritySubType.Write)
						{
							_columnSqlBuilder.AppendFormat(" CASE WHEN EXISTS(SELECT a1.* FROM [dbo].uvw_PLSC_Access_Write a1 WHERE a1.ObjectID {0} AND a1.UserID={1})\r\n" +
								"OR EXISTS(SELECT a2.* FROM [dbo].[uvw_PLSC_Access_NoDimensionClass] a2 WHERE a2.UserID={1} AND a2.ObjectTypeID={2} AND a2.WriteAccess=1)\r\n" +
								" THEN 1 ELSE 0 END ",
								GetSecurityObjectIdStatement(expression, "[T-0]"), userIdFragment, GetTypeIdExpression(expression.ForObjectClass, "[T-0]"));
						}

						if (expression.CurrentSecuritySubType == CurrentSecuritySubType.Delete)
						{
							_columnSqlBuilder.AppendFormat(" CASE WHEN EXISTS(SELECT a1.* FROM [dbo].uvw_PLSC_Access_Delete a1 WHERE a1.ObjectID {0} AND a1.UserID={1})\r\n" +
								"OR EXISTS(SELECT a2.* FROM [dbo].[uvw_PLSC_Access_NoDimensionClass] a2 WHERE a2.UserID={1} AND a2.ObjectTypeID={2} AND a2.DeleteAccess=1)\r\n" +
								" THEN 1 ELSE 0 END ",
								GetSecurityObjectIdStatement(expression, "[T-0]"), userIdFragment, GetTypeIdExpression(expression.ForObjectClass, "[T-0]"));
						}
					}
				}
				else
				{
					// A non-securable object yields 0, so the check fails for secured users.
					_columnSqlBuilder.Append(" 0 ");
				}
			}
			else
			{
				_columnSqlBuilder.Append(" 1 ");
			}
		}

		/// <summary>
		/// create access to ObjectTypeID column value
		/// </summary>
		/// <param name="fragmentClass"></param>
		/// <param name="baseAlias"></param>
		/// <returns></returns>
		private string GetTypeIdExpression(ObjectClass fragmentClass, string baseAlias)
		{
			// Chooses how the object type id is expressed, and falls back to NULL. A common-schema
			// class gives alias.[TypeID] only if it has that column, and NULL otherwise. A defined
			// type or a single using type gives its quoted ID. Several using types give a CASE,
			// for example "CASE WHEN [T-0].[colA] IS NOT NULL THEN 'idA' WHEN [T-0].[colB] IS NOT
			// NULL THEN 'idB' ELSE NULL END".
			string typeIdResult = "NULL";
			if (fragmentClass.HasCommonClassSchema)
			{
				if (fragmentClass.AttributeTable.Contains("TypeID"))
				{
					typeIdResult = baseAlias + ".[TypeID]";
				}
			}
			else if (fragmentClass.DefinedObjectType != null)
			{
				typeIdResult = string.Format("'{0}'", fragmentClass.DefinedObjectType.ID);
			}
			else if (fragmentClass.UsedInTypeTable.Count == 1)
			{
				typeIdResult = string.Format("'{0}'", fragmentClass.UsedInTypeTable.GetFirst().ID);
			}
			else if (fragmentClass.UsedInTypeTable.Count > 1)
			{
				StringBuilder sb = new StringBuilder("CASE");
				foreach (ObjectType objectType in fragmentClass.UsedInTypeTable)
				{
					sb.AppendFormat(" WHEN {0}.[{1}] IS NOT NULL THEN '{2}'", baseAlias, objectType.GetUsedInTypeColumnName(fragmentClass.Name), objectType.ID);
				}
				sb.Append(" ELSE NULL END");
				typeIdResult = sb.ToString();
			}
			return typeIdResult;
		}

		/// <summary>
		/// Create SQL for JoinExpression
		/// </summary>
		/// <param name="expression"></param>
		public override void Visit(JoinExpression expression)
		{
			// The join is only registered if a JoinDisposer exists for its alias; the child is
			// visited either way.
			if (_joinDisposerAliasTable.Contains(expression.AliasBaseName))
			{
				_joinDisposerAliasTable[expression.AliasBaseName].IncorporateJoinExpression(expression, _previousParentAttribute, _secured);
			}
			IJoinExpression oldParent = _previousParentAttribute;
			_previousParentAttribute = expression;
			expression.ChildExpression.AcceptVisitor(this);
			// Restoring the outer parent keeps sibling branches from being attached under this
			// join.
			_previousParentAttribute = oldParent;
		}

		/// <summary>
		/// Create SQL for AttributeExpression
		/// </summary>
		/// <exception cref="SQLConnectorException">
		/// If ChildExpression is empty or not named correctly
		/// </exception>
		/// <param name="expression"></param>
		public override void Visit(AttributeExpression expression)
		{
			if (expression == null) return;

			// NoSchemaResolve writes the attribute name as given, with no brackets and no alias.
			if (expression.NoSchemaResolve)
			{
				_columnSqlBuilder.Append(expression.AttributeName);
			}
			else if (expression.IsClassExpression)
			{
				if (expression.ChildExpression == null)
				{
					// A class expression writes nothing itself, so it needs a child to produce any
					// SQL.
					throw new SQLConnectorException(typeof(BuilderSqlForBaseExpression), "ChildOfClassEmpty");
				}
				expression.ChildExpression.AcceptVisitor(this);
			}
			else
			{
				if (_joinDisposerAliasTable.Contains(expression.AliasBaseName))
				{
					_joinDisposerAliasTable[expression.AliasBaseName].IncorporateAttributeExpression(expression, _previousParentAttribute, _secured);
				}

				if (expression.ChildExpression != null)
				{
					// Descending into a child requires a JoinDisposer for this alias, because the
					// child is joined relative to this attribute.
					if (!_joinDisposerAliasTable.Contains(expression.AliasBaseName)) throw new SQLConnectorException(typeof(BuilderSqlForBaseExpression), "NoJoinDisposerWithChildExpression");
					IJoinExpression oldParent = _previousParentAttribute;
					_previousParentAttribute = expression;
					expression.ChildExpression.AcceptVisitor(this);
					_previousParentAttribute = oldParent;
				}
				else
				{
					if (expression.DoLanguageResolve)
					{
						// Language-resolved attributes delegate their SQL to the attached
						// LanguageExpression.
						expression.LanguageExpression.AcceptVisitor(this);
					}
					else
					{
						string sqlColumnName;
						if (_joinDisposerAliasTable.Contains(expression.AliasBaseName))
						{
							sqlColumnName = _joinDisposerAliasTable[expression.AliasBaseName].GetSQLColumnName(expression);
						}
						else { sqlColumnName = "[" + expression.SQLAttributeName + "]"; }
						// Only the JoinDisposer path can return null here, because the fallback
						// concatenation always yields a string.
						if (sqlColumnName == null)
						{
							throw new SQLConnectorException(typeof(BuilderSqlForBaseExpression), "SQLNameNotSet");
						}
						_columnSqlBuilder.Append(sqlColumnName);
					}
				}
			}
		}

		/// <summary>
		/// Get where string for ObjectTypeID
		/// </summary>
		/// <param name="expression"></param>
		/// <returns></returns>
		private string GetSecurityTypeIdStatement(SecurityFunctionOperatorExpression expression)
		{
			// Builds " AND TypeID IN ('id1','id2') " from the used-in type ids, with a comma
			// before every id except the first. It returns an empty string when the array is null
			// or empty.
			StringBuilder tmpSb = new StringBuilder();
			Guid[] usedInTypeIds = SchemaHelper.GetUsedInTypeIds(expression);
			if (usedInTypeIds != null && usedInTypeIds.Length > 0)
			{
				tmpSb.Append(" AND TypeID IN (");
				bool first = true;
				foreach (Guid typeId in usedInTypeIds)
				{
					if (!first)
					{
						tmpSb.Append(",");
					}
					first = false;
					tmpSb.AppendFormat("'{0}'", typeId);
				}
				tmpSb.Append(") ");
			}
			return tmpSb.ToString();
		}

		/// <summary>
		/// Get where string for object id
		/// </summary>
		/// <param name="expression"></param>
		/// <param name="tableAlias"></param>
		/// <returns></returns>
		private string GetSecurityObjectIdStatement(SecurityFunctionOperatorExpression expression, string tableAlias)
		{
			// The result completes "ObjectID {0}" in the access subqueries. Language classes map
			// their row ID to the owning object through an IN subquery; other classes compare
			// directly with alias.[ObjectIdColumn].
			if (SchemaHelper.NeedsLanguageClassQuery(expression))
			{
				return string.Format(" IN (SELECT [{0}] FROM [{1}].[{2}].[{3}] WHERE ID = {4}.[{5}])",
					SchemaHelper.GetObjectIdColumn(expression),
					SchemaHelper.GetBaseTableDatabase(expression),
					SchemaHelper.GetBaseTableDatabaseSchema(expression),
					SchemaHelper.GetLanguageClassBaseTable(expression),
					tableAlias, SchemaHelper.GetLanguageClassOwnerColumn(expression));
			}
			else
			{
				return "= " + tableAlias + ".[" + SchemaHelper.GetObjectIdColumn(expression) + "]";
			}
		}
	}

	#endregion Builder for the expression and its dependents
}
