/*
 * Walks a parsed expression tree and fills in schema data in place, keeping a current class that
 * each nested Bind swaps in and then restores. A name is looked up first as an attribute of the
 * current class, then as an alias from the expression's alias table or the root alias. Paths,
 * joins, table alias operators and sub queries move binding into another class for their children.
 * Parameter literals are typed from the parameter collection, which must be set through
 * SetParameters before AddSchemaInfo runs. Every operator computes its result type only after its
 * operands are bound.
 */
using System;
using talnerex.SPS.DataLayer.Query.FunctionExpression;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Binds a parsed expression to the schema: attribute names become schema attributes of the
    /// class they are read in (a path "A.B" follows the relation of A to the class on its other
    /// side), aliases of sub queries and joins become class expressions, parameters get their type
    /// and value, and every operator checks and takes its result type bottom-up.
    /// </summary>
    public class VisitorAddSchemaInfo : BaseExpressionVisitor
    {
        /// <summary>
        /// Name under which the constructor's class can be referenced, compared ignoring case. With
        /// the schema-manager constructor there is no base class, so this alias never resolves.
        /// </summary>
        private const string RootAlias = "base";

        private readonly IDataDefinition _baseClass;
        private readonly SchemaManager _schemaManager;
        /// <summary>
        /// Starts empty, so every parameter is unknown until SetParameters supplies values, and an
        /// unknown parameter throws unless IgnoreSchemaError includes Parameter.
        /// </summary>
        private AsqlParameterCollection _parameters = new AsqlParameterCollection();

        // The class unqualified attribute names are looked up in.
        private IDataDefinition _currentClass;

        public VisitorAddSchemaInfo(IDataDefinition objectClass)
        {
            _baseClass = objectClass;
            // The schema manager comes from the class when it is an ObjectClass; otherwise it
            // comes from the engine's current context.
            _schemaManager = (objectClass as ObjectClass)?.SchemaManager ?? SPSDataEngine.Instance().GetSchemaManagerForActualContext();
            // By default only virtual relation ends are tolerated; a parameter of unknown type
            // still throws.
            IgnoreSchemaError = IgnoreSchemaError.VirtualEnd;
        }

        /// <summary>
        /// Without a base class the current class starts as null, so unqualified names can resolve
        /// only through alias tables.
        /// </summary>
        internal VisitorAddSchemaInfo(SchemaManager schemaManager)
        {
            _schemaManager = schemaManager;
            IgnoreSchemaError = IgnoreSchemaError.VirtualEnd;
        }

        /// <summary>
        /// Schema errors that are tolerated: VirtualEnd lets a path end on the N side of a
        /// relation, Parameter leaves unknown parameters untyped.
        /// </summary>
        public IgnoreSchemaError IgnoreSchemaError { get; set; }

        public AsqlParameterCollection Parameters => _parameters;

        public void SetParameters(AsqlParameterCollection parameters)
        {
            // A null collection is replaced by an empty one, so the parameter lookups need no null
            // check.
            _parameters = parameters ?? new AsqlParameterCollection();
        }

        /// <summary>
        /// Binds the expression; an expression marked as bound (HasSchemaInfo) is left as it is.
        /// </summary>
        public BaseExpression AddSchemaInfo(BaseExpression expression)
        {
            // Each call restarts from the base class. Only the returned root is marked as bound,
            // so a second call on that root returns it at once.
            if (expression == null || expression.HasSchemaInfo) return expression;
            _currentClass = _baseClass;
            // A visit that returns null keeps the original node.
            BaseExpression result = expression.AcceptVisitor(this) ?? expression;
            result.HasSchemaInfo = true;
            return result;
        }

        /// <summary>
        /// Binds a subexpression with inClass as the current class. The previous class is restored
        /// afterwards, even when binding throws, so sibling operands still resolve in the outer
        /// class.
        /// </summary>
        private BaseExpression Bind(BaseExpression expression, IDataDefinition inClass)
        {
            if (expression == null || expression.HasSchemaInfo) return expression;
            IDataDefinition saved = _currentClass;
            _currentClass = inClass;
            try
            {
                return expression.AcceptVisitor(this) ?? expression;
            }
            finally
            {
                _currentClass = saved;
            }
        }

        private BaseExpression Bind(BaseExpression expression) => Bind(expression, _currentClass);

        private IDataDefinition ResolveAlias(BaseExpression expression, string name)
        {
            SubQueryAliasTable aliases = expression.SubQueryAliasTable;
            // The expression's own aliases are checked first, so an alias named "base" in a sub
            // query hides the base class.
            if (aliases != null && aliases.Contains(name)) return aliases[name];
            if (_baseClass != null && string.Equals(name, RootAlias, StringComparison.OrdinalIgnoreCase)) return _baseClass;
            return null;
        }

        private IDataDefinition GetClass(string name)
        {
            // Returns null instead of throwing for empty or unknown names, so each caller raises
            // its own error.
            if (string.IsNullOrEmpty(name) || _schemaManager == null || !_schemaManager.ContainsClass(name)) return null;
            return _schemaManager.GetClass(name);
        }

        #region Attributes

        public override BaseExpression Visit(AttributeExpression expression)
        {
            // Class references that a table alias operator or sub query has already handled stay
            // untouched; they name a class, not an attribute.
            if (expression.NoSchemaResolve) return expression;

            // Already bound (built from a schema attribute): only its path is left to bind.
            if (expression.ObjectAttribute != null)
            {
                // The owning class is filled from the attribute when the node has none.
                if (expression.BaseObjectClass == null) expression.BaseObjectClassInternal = expression.ObjectAttribute.BelongsToSchemaObjectClass;
                BindAttributePath(expression, expression.ObjectAttribute);
                return expression;
            }

            string name = expression.AttributeName;
            // "*" binds to the whole current class and follows no path.
            if (name == "*")
            {
                expression.IsAsteriskAttribute = true;
                expression.BaseObjectClassInternal = _currentClass;
                expression.AttributeType = AttributeType.Asterisk;
                return expression;
            }

            // An attribute of the current class wins over an alias with the same name, unless the
            // node is already marked as a class expression.
            if (_currentClass != null && _currentClass.AttributeTable.Contains(name) && !expression.IsClassExpression)
            {
                var attribute = (ObjectAttribute)_currentClass.AttributeTable[name];
                expression.ObjectAttribute = attribute;
                expression.BaseObjectClassInternal = _currentClass;
                BindAttributePath(expression, attribute);
                return expression;
            }

            // Example: in a sub query declared "[Order] AS o", the name o finds Order in the alias
            // table, and the path o.Number then binds Number in Order.
            IDataDefinition aliasClass = ResolveAlias(expression, name);
            if (aliasClass != null)
            {
                expression.IsClassExpressionInternal = true;
                expression.BaseObjectClassInternal = aliasClass;
                expression.AliasBaseName = name;
                if (expression.ChildExpression != null)
                {
                    expression.ChildExpression = Bind(expression.ChildExpression, aliasClass);
                    expression.AttributeType = expression.ChildExpression.AttributeType;
                }
                else
                {
                    // An alias without a path stands for the class itself.
                    expression.AttributeType = AttributeType.Expression;
                }
                return expression;
            }

            // The error names the class that was searched; that class is null when binding has no
            // current class.
            throw ExpressionParserException.BuildException("NoObjectAttributeResolve", name, _currentClass?.Name);
        }

        /// <summary>
        /// A path continues in the class on the other side of the attribute's relation; the
        /// expression takes the type of the end of the path. A relation attribute without a path
        /// that only ends a 1:N relation has no value of its own.
        /// </summary>
        private void BindAttributePath(AttributeExpression expression, IAttribute attribute)
        {
            if (expression.ChildExpression != null)
            {
                // A class set on the node for an object-ID relation takes precedence over the
                // other side of the attribute's relation.
                IDataDefinition otherSide = expression.ObjectIDRelatedClass ?? attribute.RelationOtherSide;
                if (otherSide == null)
                {
                    throw ExpressionParserException.BuildException("RelationAttribteNoRelationMatch", attribute.Name);
                }
                expression.ChildExpression = Bind(expression.ChildExpression, otherSide);
                expression.AttributeType = expression.ChildExpression.AttributeType;
                return;
            }

            AttributeType type = AttributeExpression.GetQueryAttributeType(attribute.AttributeValueType, false);
            // A virtual attribute that implements a relation has no column of its own. Without a
            // path it is typed VirtualRelationEnd and accepted only while IgnoreSchemaError
            // includes VirtualEnd.
            if (attribute.IsVirtual && attribute.ImplementedRelation != null)
            {
                type = AttributeType.VirtualRelationEnd;
                if ((IgnoreSchemaError & IgnoreSchemaError.VirtualEnd) == 0)
                {
                    throw ExpressionParserException.BuildException("AttributeVirtualNoIDForRelation", attribute.Name);
                }
            }
            expression.AttributeType = type;
        }

        public override BaseExpression Visit(JoinExpression expression)
        {
            // The join's path binds in the join's own class, or in the current class when the join
            // has none.
            IDataDefinition joinedClass = expression.BaseObjectClass ?? _currentClass;
            if (expression.ChildExpression != null)
            {
                expression.ChildExpression = Bind(expression.ChildExpression, joinedClass);
                expression.AttributeType = expression.ChildExpression.AttributeType;
            }
            return expression;
        }

        /// <summary>
        /// T(Class), JOIN([Class], L.x = R.y) and TYPECONTEXT run from the current class to
        /// another class; the replacement the operator stands for is bound in its place.
        /// </summary>
        public override BaseExpression Visit(TableAliasOperatorExpression expression)
        {
            TableAliasFunctionExpressionType type = expression.TableAliasFunctionExpressionType;
            // FromClass records the class the operator is used in, before any binding moves away
            // from it.
            type.FromClass = _currentClass;

            var classReference = expression.Parameter.Count > 0 ? expression.Parameter[0] as AttributeExpression : null;
            // A plain class name as the first parameter sets the target class and is marked so it
            // is not resolved as an attribute. A name the schema does not know throws.
            if (classReference != null && classReference.ChildExpression == null)
            {
                IDataDefinition target = GetClass(classReference.AttributeName);
                if (target == null)
                {
                    throw ExpressionParserException.BuildException("IncorrectAliasDefinitionClassNotExists", classReference.AttributeName);
                }
                type.ToClass = target;
                classReference.NoSchemaResolve = true;
            }
            else if (type.ToClass == null)
            {
                // Without a class parameter, the target stays in the current class.
                type.ToClass = _currentClass;
            }

            // A join condition compares the left (L) and the right (R) class.
            if (expression.Parameter.Count > 1 && expression.Parameter[1] != null)
            {
                // The condition sees L and R together with the aliases already in scope, and
                // unqualified names in it resolve in the target class. Example: JOIN([Order], L.ID
                // = R.CustomerID) used in Customer binds ID in Customer and CustomerID in Order.
                var aliases = new SubQueryAliasTable();
                aliases.Add("L", type.FromClass);
                aliases.Add("R", type.ToClass);
                aliases.Add(expression.SubQueryAliasTable);
                BaseExpression condition = expression.Parameter[1];
                condition.SubQueryAliasTable = aliases;
                expression.Parameter[1] = Bind(condition, type.ToClass);
            }

            // When a replacement exists, it is bound in place starting from the source class, and
            // the child is not bound. Otherwise the child continues in the target class.
            BaseExpression insteadOf = expression.InsteadOfExpression;
            if (insteadOf != null)
            {
                Bind(insteadOf, type.FromClass);
            }
            else if (type.ChildExpression != null)
            {
                type.ChildExpression = Bind(type.ChildExpression, type.ToClass);
            }

            // The type check runs last, after the class reference, the condition and the
            // replacement or child are bound.
            expression.CheckAndAddAttributeType();
            return expression;
        }

        #endregion

        #region Operators

        public override BaseExpression Visit(LiteralExpression expression)
        {
            // Plain literals keep the type they were read with; only parameters are looked up.
            if (!expression.IsParameter) return expression;

            // The lookup key is the literal's value, which the parameter parser stores with the @
            // sign, for example "@IDs".
            string name = expression.Value as string;
            if (name != null && _parameters.ContainsKey(name))
            {
                AsqlParameter parameter = _parameters[name];
                // A list parameter takes the list form of its element type, so IntType becomes
                // IntTypeList. Types without a list form stay as they are.
                expression.AttributeType = parameter.IsListParameter
                    ? ListType(parameter.ParameterType)
                    : parameter.ParameterType;
                expression.ParameterValue = parameter.Value;
                return expression;
            }
            if ((IgnoreSchemaError & IgnoreSchemaError.Parameter) == 0)
            {
                throw ExpressionParserException.BuildException("ParameterTypeUnknown", name);
            }
            // A tolerated unknown parameter keeps its previous type and gets no value.
            return expression;
        }

        private static AttributeType ListType(AttributeType elementType)
        {
            switch (elementType)
            {
                case AttributeType.GuidType: return AttributeType.GuidTypeList;
                case AttributeType.IntType: return AttributeType.IntTypeList;
                case AttributeType.DateType: return AttributeType.DateTypeList;
                case AttributeType.StringType: return AttributeType.StringTypeList;
                default: return elementType;
            }
        }

        public override BaseExpression Visit(BinaryOperatorExpression expression)
        {
            // Both operands bind in the current class before the operator checks their types.
            expression.LeftExpression = Bind(expression.LeftExpression);
            expression.RightExpression = Bind(expression.RightExpression);
            expression.CheckAndAddAttributeType();
            return expression;
        }

        public override BaseExpression Visit(UnaryOperatorExpression expression)
        {
            expression.Expression = Bind(expression.Expression);
            expression.CheckAndAddAttributeType();
            return expression;
        }

        /// <summary>
        /// Parameters are bound first, then the function checks them. A sub query binds its value,
        /// filter and order in the class of its alias "[Class] AS alias".
        /// </summary>
        public override BaseExpression Visit(FunctionOperatorExpression expression)
        {
            // An ordinary function binds all its parameters in the current class. A sub query
            // switches to its alias class and skips parameter 0, which is the alias definition
            // itself.
            IDataDefinition parameterClass = _currentClass;
            int first = 0;
            var subQuery = expression as SubQueryFunctionOperatorExpression;
            if (subQuery != null)
            {
                AttributeExpression aliasParameter = subQuery.AliasBaseParameter;
                IDataDefinition subQueryClass = GetClass(aliasParameter.AttributeName);
                if (subQueryClass == null)
                {
                    throw ExpressionParserException.BuildException("IncorrectAliasDefinitionClassNotExists", aliasParameter.AttributeName);
                }
                // The alias is registered only once, under its column name, so the value, filter
                // and order of the sub query can use it to reach the sub query class.
                if (!subQuery.SubQueryAliasTable.Contains(aliasParameter.DataSetColumnName))
                {
                    subQuery.SubQueryAliasTable.Add(aliasParameter.DataSetColumnName, subQueryClass);
                }
                aliasParameter.NoSchemaResolve = true;
                aliasParameter.BaseObjectClassInternal = subQueryClass;
                var subQueryType = (SubQueryFunctionExpressionType)subQuery.FunctionExpressionType;
                // Table data is filled only when it is not yet set: the name, database, schema and
                // each stored (non-virtual) column of the class.
                if (subQueryType.DBTableName == null)
                {
                    subQueryType.DBTableName = subQueryClass.MainTableName;
                    subQueryType.DBTableDatabase = subQueryClass.MainTableDatabaseName;
                    subQueryType.DBTableDatabaseSchema = subQueryClass.MainTableDatabaseSchema;
                    foreach (IAttribute attribute in subQueryClass.AttributeTable)
                    {
                        if (!attribute.IsVirtual) subQueryType.DBTableTableColumns.Add(attribute.DbColumnName);
                    }
                }
                parameterClass = subQueryClass;
                first = 1;
            }

            for (int i = first; i < expression.Parameter.Count; i++)
            {
                BaseExpression parameter = expression.Parameter[i];
                if (parameter == null) continue;
                // The OrderByExpression node is kept as it is, and each of its columns is bound in
                // the parameter class.
                if (parameter is OrderByExpression orderBy)
                {
                    foreach (ColumnOrder column in orderBy.Columns)
                    {
                        column.BaseExpression = Bind(column.BaseExpression, parameterClass);
                    }
                    continue;
                }
                expression.Parameter[i] = Bind(parameter, parameterClass);
            }

            // The type check needs every parameter bound first; the replacement is bound only
            // afterwards.
            expression.CheckAndAddAttributeType();
            BaseExpression insteadOf = expression.InsteadOfExpression;
            // An unbound replacement is bound in the current class and marked, so later visits
            // skip it.
            if (insteadOf != null && !insteadOf.HasSchemaInfo)
            {
                Bind(insteadOf);
                insteadOf.HasSchemaInfo = true;
            }
            return expression;
        }

        public override BaseExpression Visit(SecurityFunctionOperatorExpression expression)
        {
            // Security, IfDef and SubFilter functions bind like any other function, including the
            // sub query path when they are one.
            return Visit((FunctionOperatorExpression)expression);
        }

        public override BaseExpression Visit(IfDefFunctionOperatorExpression expression)
        {
            return Visit((FunctionOperatorExpression)expression);
        }

        public override BaseExpression Visit(SubFilterFunctionOperatorExpression expression)
        {
            return Visit((FunctionOperatorExpression)expression);
        }

        internal override BaseExpression Visit(OrderByExpression expression)
        {
            foreach (ColumnOrder column in expression.Columns)
            {
                // Order columns outside a function bind in the current class.
                column.BaseExpression = Bind(column.BaseExpression);
            }
            return expression;
        }

        #endregion
    }
}
