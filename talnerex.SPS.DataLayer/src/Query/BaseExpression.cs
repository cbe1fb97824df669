/*
 * Models a query expression tree and the helpers that build and walk it. Each node keeps its
 * children in a ParameterList. A child's parent link is set and cleared through OnParameterSet and
 * OnParameterSetComplete. Values such as the subquery flag, the alias table and the alias base
 * name fall back to the parent chain when a node has none of its own. Static helpers join two
 * expressions with AND, OR or binary OR, and the logical ones flatten and drop operands that mean
 * the same thing. Clone makes a deep copy of the parameters and guards against runaway depth, and
 * BaseExpressionVisitor supplies default visit methods that return the node unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// A node's operands live in Parameter; the node itself reaches up the tree only through
    /// _parentExpression.
    /// </summary>
    public abstract class BaseExpression : IKeywordStateEnabled<BaseExpression>
    {
        // Detect circular tree structures (Performance)
        private const int  MaxStackDepth = 4000;

        /// <summary>
        /// Written only by OnParameterSet, OnParameterSetComplete and the ParentExpression setter,
        /// and read by every inherited lookup below; null marks a root.
        /// </summary>
        private BaseExpression _parentExpression;
        /// <summary>
        /// The stored type; the AttributeType getter hides it while ForceTimeStamp is set.
        /// </summary>
        private AttributeType _attributeType;
        /// <summary>
        /// Only this node's own flag; IsSubQueryExpression also asks the ancestors when this is
        /// false.
        /// </summary>
        private bool _isSubQueryExpression;
        /// <summary>
        /// Null means the table is taken from the parent through SubQueryAliasTable.
        /// </summary>
        private SubQueryAliasTable _subQueryAliasTable;
        /// <summary>
        /// Null or empty means the name is taken from the parent, or "base" at the root.
        /// </summary>
        private string _aliasBaseName;

        /// <summary>
        /// ContainsAttribute calls this and then reads the visitor's state; it ignores the returned
        /// expression.
        /// </summary>
        public abstract BaseExpression AcceptVisitor(BaseExpressionVisitor visitor);

        // Set we the data definition
        internal abstract Schema.Internal.IDataDefinition BaseObjectClass { get; }

        // Returns true if this instance is an operator, such as Locate(), AND, OR, and so on.
        internal abstract bool IsOperator { get; }
        public abstract OperatorType OperatorType { get; }
        /// <summary>
        /// Returns the calculated query of an expression. For example AND(1, 2) will return (1 AND 2).
        /// </summary>
        internal abstract string CalculatedQuery { get; }
        // Compares two expressions for its logic (semantics) and not its syntax
        internal abstract bool HasSameMeaning(BaseExpression compareExpression);

        public abstract BaseExpression ConstructCopy(string parseString, ref int position);

        /// <summary>
        /// Starts as an empty dictionary in the constructor. MemberwiseClone in Clone copies the
        /// reference, so a clone shares the same dictionary with its source.
        /// </summary>
        public Dictionary<string, LiteralExpression> AsqlParameter { get; private set; }
        /// <summary>
        /// Maps a schema attribute type to the CLR type used for its values. Several types share
        /// one result: string and text give string, varbinary and blob give byte[], and the three
        /// Guid-like types give Guid. BoolType maps to Int32, while BitType maps to bool.
        /// </summary>
        public static Type GetAttributeTypeDotNetType(AttributeType attributeType)
        {
            switch (attributeType)
            {
                // Using switch to speed things up
                case AttributeType.StringType:
                    return typeof(string);
                case AttributeType.VarBinaryType:
                    return typeof(byte[]);
                case AttributeType.TextType:
                    return typeof(string);
                case AttributeType.GuidType:
                    return typeof(Guid);
                case AttributeType.IntType:
                    return typeof(Int32);
                case AttributeType.DateType:
                    return typeof(DateTime);
                case AttributeType.LongType:
                    return typeof(long);
                case AttributeType.FloatType:
                    return typeof(float);
                case AttributeType.BlobType:
                    return typeof(byte[]);
                case AttributeType.VirtualRelationEnd:
                    return typeof(Guid);
                case AttributeType.BoolType:
                    return typeof(Int32);
                case AttributeType.DecimalType:
                    return typeof(decimal);
                case AttributeType.ExpressionGuidType:
                    // Guid could be NULL as well so return Guid as the type
                    return typeof(Guid);
                case AttributeType.BitType:
                    return typeof(bool);
                // Unknown types return typeof(void) instead of throwing, so callers can test for
                // it.
                default:
                    return typeof(void);
            }
        }
        
        /// <summary>
        /// Joins two conditions with AND. A null side yields the other side, two nulls yield null,
        /// and equal meaning yields firstExpression alone. Otherwise each AND operand of the second
        /// side is either merged into a matching left-join attribute of the first side, dropped as
        /// a duplicate, or appended. Example: first = A AND B, second = B AND C gives (A AND B) AND
        /// C.
        /// </summary>
        public static BaseExpression AndLogicalCombineExpressions(BaseExpression firstExpression, BaseExpression secondExpression)
        {
            BaseExpression result = null;

            // 'And' the logical expressions together
            if (firstExpression == null)
            {
                if (secondExpression != null)
                {
                    // return secondExpression as result
                    result = secondExpression;
                }
            }
            else
            {
                if (secondExpression != null)
                {
                    if (firstExpression.HasSameMeaning(secondExpression))
                    {
                        // Return first expression only
                        return firstExpression;
                    }
                    
                    // Only a binary operator node is split into its And operands; any other
                    // expression becomes a one-item list.
                    var arguments1stList = new ArrayList();
                    if (firstExpression.IsOperator &&
                        firstExpression.NodeType == NodeType.BinaryOperator)
                    {
                        ((BinaryOperatorExpression)firstExpression).SplitIntoArguments(arguments1stList,
                            BinaryOperatorSubType.And);
                    }
                    else
                    {
                        // Just add the expression to list
                        arguments1stList.Add(firstExpression);
                    }
                    
                    var arguments2ndList = new ArrayList();
                    if (secondExpression.IsOperator &&
                        secondExpression.NodeType == NodeType.BinaryOperator)
                    {
                        ((BinaryOperatorExpression)secondExpression).SplitIntoArguments(arguments2ndList,
                            BinaryOperatorSubType.And);
                    }
                    else
                    {
                        arguments2ndList.Add(secondExpression);
                    }
                    
                    // The result starts as the first expression itself, not a copy, so appended
                    // operands wrap it and any merge below changes it in place.
                    result = firstExpression;
                    foreach (BaseExpression arg in arguments2ndList)
                    {
                        bool expressionFoundInFirstExpr = false;

                        foreach (BaseExpression arg1Expr in arguments1stList)
                        {
                            // Two left-join attribute expressions with the same name (case
                            // ignored) that both have children are folded into one join. Example:
                            // a left-joined Rel carrying X = 1 plus a left-joined rel carrying Y =
                            // 2 leaves one Rel whose child is X = 1 AND Y = 2, so no second join
                            // is added.
                            if (arg1Expr is AttributeExpression attribute1Expr &&
                                (arg as AttributeExpression) is var arg2Expr && arg2Expr != null &&
                                string.Compare(attribute1Expr.AttributeName, arg2Expr.AttributeName,
                                    StringComparison.OrdinalIgnoreCase) == 0 &&
                                attribute1Expr.JoinType == JoinType.LeftJoin &&
                                arg2Expr.JoinType == JoinType.LeftJoin &&
                                attribute1Expr.ChildExpression != null &&
                                arg2Expr.ChildExpression != null)
                            {
                                // Recursive call, and it writes into a node that belongs to
                                // firstExpression, so the caller's tree changes.
                                attribute1Expr.ChildExpression =
                                    AndLogicalCombineExpressions(attribute1Expr.ChildExpression,
                                        arg2Expr.ChildExpression);
                                expressionFoundInFirstExpr = true;
                                break;
                            }

                            // An operand that means the same as one already on the first side adds
                            // nothing to an AND, so it is skipped.
                            if (arg.HasSameMeaning(arg1Expr))
                            {
                                // Expression is part of another expression so remove it
                                expressionFoundInFirstExpr = true;
                                break;
                            }
                        }

                        // Each new operand becomes the right side of a new node whose left side is
                        // the result so far, building a left-deep chain such as ((first AND c1)
                        // AND c2).
                        if (!expressionFoundInFirstExpr)
                        {
                            // Create new expression and add the arg as the right side of an AND comparison
                            result =
                                new BinaryOperatorExpression(OperatorType.LogicalAnd, BinaryOperatorSubType.And)
                                {
                                    LeftExpression = result,
                                    RightExpression = arg
                                };
                        }
                    }
                }
                else
                {
                    // return firstExpression as result
                    result = firstExpression;
                }
            }

            return result;
        }

        /// <summary>
        /// Same null, equal-meaning and flattening rules as the AND version, but split on the Or
        /// subtype and without merging left-join attributes. Example: first = A OR B, second = B OR
        /// C gives (A OR B) OR C, because B is skipped.
        /// </summary>
        public static BaseExpression OrLogicalCombineExpressions(BaseExpression firstExpression,
            BaseExpression secondExpression)
        {
            BaseExpression result = null;

            // 'Or' the logical expressions together
            if (firstExpression == null)
            {
                if (secondExpression != null)
                {
                    // Return secondExpression as result
                    result = secondExpression;
                }
            }
            else
            {
                if (secondExpression != null)
                {
                    if (firstExpression.HasSameMeaning(secondExpression))
                    {
                        // Return first expression only
                        return firstExpression;
                    }

                    var argument1stArrayList = new ArrayList();
                    if (firstExpression.IsOperator &&
                        firstExpression.NodeType == NodeType.BinaryOperator)
                    {
                        ((BinaryOperatorExpression) firstExpression).SplitIntoArguments(argument1stArrayList,
                            BinaryOperatorSubType.Or);
                    }
                    else
                    {
                        // Just add the expression to list
                        argument1stArrayList.Add(firstExpression);
                    }

                    var argument2ndArrayList = new ArrayList();
                    if (secondExpression.IsOperator &&
                        secondExpression.NodeType == NodeType.BinaryOperator)
                    {
                        ((BinaryOperatorExpression) secondExpression).SplitIntoArguments(argument2ndArrayList,
                            BinaryOperatorSubType.Or);
                    }
                    else
                    {
                        // Just add the expression to list
                        argument2ndArrayList.Add(secondExpression);
                    }

                    result = firstExpression;
                    foreach (BaseExpression secondPart in argument2ndArrayList)
                    {
                        // A second-side operand is redundant if it has the same meaning as any
                        // first-side operand.
                        bool expressionFoundInFirstExpr = argument1stArrayList.Cast<BaseExpression>().Any(
                            firstPart => secondPart.HasSameMeaning(firstPart));

                        if (!expressionFoundInFirstExpr)
                        {
                            // Create new expression and add the arg as the right side of an OR comparison
                            result =
                                new BinaryOperatorExpression(OperatorType.LogicalOr, BinaryOperatorSubType.Or)
                                {
                                    LeftExpression = result,
                                    RightExpression = secondPart
                                };
                        }
                    }
                }
                else
                {
                    // return firstExpression as result
                    result = firstExpression;
                }
            }

            return result;
        }


        /// <summary>
		/// This method is used to combine an already existing BinaryOperator with another
		/// BaseExpression to be combined via a BinaryOr expression
		///
		/// When passing two same expression, no check is made, and a BinaryOr is added
		/// </summary>
		/// <param name="firstExpression">First Expression, can be null</param>
		/// <param name="secondExpression">Second Expression, can be null</param>
		public static BaseExpression OrBinaryCombineExpressions(BaseExpression firstExpression,
            BaseExpression secondExpression)
        {
            BaseExpression result = null;

            // 'Or' the logical expressions together
            if (firstExpression == null)
            {
                if (secondExpression != null)
                {
                    // Return secondExpression as result
                    result = secondExpression;
                }
            }
            else
            {
                // Unlike OrLogicalCombineExpressions, nothing is flattened or compared here; both
                // sides go under one node with OperatorType.Binary and the BinaryOr subtype.
                if (secondExpression == null)
                {
                    result = firstExpression;
                }
                else
                {
                    // Create new expression and add the arg as the right side of an OR comparison
                    result =
                        new BinaryOperatorExpression(OperatorType.Binary, BinaryOperatorSubType.BinaryOr)
                        {
                            LeftExpression = firstExpression, RightExpression = secondExpression
                        };
                }
            }

            return result;
        }


        /// <summary>
        /// Null passes through. Any other input is always wrapped in a new Not node with no
        /// simplification, so calling it twice gives two nested Not nodes.
        /// </summary>
        public static BaseExpression NotLogicalExpression(BaseExpression expression)
        {
            if (expression == null) return null;

            return new UnaryOperatorExpression(OperatorType.Not) {Expression = expression};
        }


        /// <summary>
        /// Checks if an expressions contains an attribute guid variable
        /// </summary>
        public static bool ContainsAttribute(BaseExpression expression, Guid attributeGuid)
        {
            // Returns false for a null tree without creating a visitor.
            if (expression == null) return false;

            var visitor = new VisitorExpressionContainsVariable(attributeGuid);
            expression.AcceptVisitor(visitor);

            return visitor.FoundAttribute;
        }

        /// <summary>
        /// Defaults to an empty string rather than null; DisplayName and DataTableColumnName return
        /// it unless they are overridden.
        /// </summary>
        public string DataSetColumnName { get; internal set; } = "";

        #region Constructor

        /// <summary>
        /// The parameter list gets this node as its owner, and all flags start false.
        /// </summary>
        internal BaseExpression()
        {
            Parameter = new ParameterList(this);
            IsExpression = false;
            ForceTimeStamp           = false;
            _isSubQueryExpression    = false;
            HasSchemaInfo            = false;
            Restricted               = false;
            AsqlParameter  = new Dictionary<string, LiteralExpression>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// While ForceTimeStamp is set, the node reports BlobType whatever was stored. The setter
        /// still stores the value, so clearing the flag brings the stored type back.
        /// </summary>
        public virtual AttributeType AttributeType
        {
            get { return ForceTimeStamp ? AttributeType.BlobType : _attributeType; }
            set { _attributeType = value; }
        }

        public bool Restricted { get; internal set; }

        // Clones childs too
        internal virtual BaseExpression Clone(int stackDepth = 0)
        {
            // The depth counts nested Clone calls along one path and is passed on to each
            // parameter's Clone, so a tree deeper than MaxStackDepth throws
            // ASQLExpressionTooComplex instead of recursing on.
            stackDepth++;
            
            if (stackDepth > MaxStackDepth)
            {
                throw ExpressionParserException.BuildException("ASQLExpressionTooComplex", new object[] { });
            }
            
            // MemberwiseClone copies every field shallowly, including _parentExpression and
            // AsqlParameter, so only the parameter list and the alias table are replaced below.
            var expr = MemberwiseClone() as BaseExpression;

            if (expr != null)
            {
                expr.Parameter = new ParameterList(expr, Parameter.Count);
                for (int i = 0; i < Parameter.Count; i++)
                {
                    // Null entries stay null; every other child is cloned with the current depth.
                    expr.Parameter.Insert(i, Parameter[i]?.Clone(stackDepth));
                }
            }

            // Reads the field, not the property, so only a table this node owns is copied; an
            // inherited table is still reached through the copied parent link.
            if (_subQueryAliasTable != null && expr != null)
            {
                expr.SubQueryAliasTable = _subQueryAliasTable.Clone();
            }

            stackDepth--;
            return expr;
        }

        /// <summary>
        /// Returns the first non-Unique value reported by a non-null parameter, in list order. It
        /// returns Unique when there are no parameters or all of them are Unique.
        /// </summary>
        internal virtual HasUniqueResults HasUniqueResults
        {
            get
            {
                foreach (BaseExpression param in Parameter)
                {
                    if (param != null && param.HasUniqueResults != HasUniqueResults.Unique)
                        return param.HasUniqueResults;
                }
                return HasUniqueResults.Unique;
            }
        }

        internal virtual bool IsAliasExpression
        {
            get { return false; }
        }

        /// <summary>
        /// True when this node or any ancestor has the flag set. Setting false clears only the
        /// local flag, so an ancestor's true still shows through.
        /// </summary>
        internal virtual bool IsSubQueryExpression
        {
            get
            {
                if (_isSubQueryExpression == false
                    && _parentExpression != null)
                    return _parentExpression.IsSubQueryExpression;
            
                return _isSubQueryExpression;
            }

            set { _isSubQueryExpression = value; }
        }

        /// <summary>
        /// A base node is not a child holder itself; it reports children only if some parameter
        /// does. An empty list gives false, and BaseExpressionWithChilds overrides this to test its
        /// ChildExpression.
        /// </summary>
        public virtual bool HasChilds
        {
            get
            {
                foreach (BaseExpression param in Parameter)
                {
                    if (param.HasChilds)
                    {
                        return true;
                    }
                }

                return false;
            }
        }


        /// <summary>
        /// Default post-parse step: returns this node and leaves the parse position where it was.
        /// </summary>
        internal virtual BaseExpression PostParse(string parseString, int parsePosition, out int outParsePosition)
        {
            outParsePosition = parsePosition;
            return this;
        }

        /// <summary>
        /// Returns this node's own table, or else the nearest ancestor's, or null if none on the
        /// chain has one.
        /// </summary>
        internal SubQueryAliasTable SubQueryAliasTable
        {
            get
            {
                // This is a hack to ensure that the expressions from the workspace query
                // get the values of the parent expr from the client query on clone
                if (_subQueryAliasTable == null && _parentExpression != null)
                {
                    return _parentExpression.SubQueryAliasTable;
                }
                else
                {
                    return _subQueryAliasTable;
                }
            }
            set { _subQueryAliasTable = value; }
        }

        /// <summary>
        /// Detaches the replaced parameter by clearing its parent link, even if that link pointed
        /// to another node, then points the new parameter at this node.
        /// </summary>
        internal virtual void OnParameterSet(int key, BaseExpression oldParameter, BaseExpression newParameter)
        {
            if (oldParameter?._parentExpression != null)
            {
                oldParameter._parentExpression = null;
            }

            if (newParameter != null && !ReferenceEquals(newParameter._parentExpression, this))
            {
                newParameter._parentExpression = this;
            }
        }

        /// <summary>
        /// Same parent-link update as OnParameterSet.
        /// </summary>
        internal virtual void OnParameterSetComplete(int key, BaseExpression oldParameter, BaseExpression newParameter)
        {
            if (oldParameter?._parentExpression != null)
            {
                oldParameter._parentExpression = null;
            }

            if (newParameter != null && !ReferenceEquals(newParameter._parentExpression, this))
            {
                newParameter._parentExpression = this;
            }
        }

        /// <summary>
        /// The combine helpers cast to BinaryOperatorExpression only when this returns
        /// BinaryOperator and IsOperator is true.
        /// </summary>
        public virtual NodeType NodeType => NodeType.Expression;

        internal bool IsExpression { get; set; }
        internal bool HasSchemaInfo { get; set; }

        /// <summary>
        /// Walks up to the nearest ancestor that is a BaseExpressionWithChilds, skipping any other
        /// kind of node, and returns null at the root.
        /// </summary>
        internal virtual BaseExpressionWithChilds ParentAttribute =>
            _parentExpression switch
            {
                null => null,
                BaseExpressionWithChilds parentAttribute => parentAttribute,
                _ => _parentExpression.ParentAttribute
            };


        /// <summary>
        /// Parent expression of an expression (if any).
        /// </summary>
        public virtual BaseExpression ParentExpression
        {
            get => _parentExpression;
            internal set => _parentExpression = value;
        }

        // This is the alias base expression name for an expression. For example 'ob_tel_base'
        internal virtual string AliasBaseName
        {
            // Uses this node's name if set. Otherwise it asks the parent, so a chain with no names
            // at all resolves to "base" at the root.
            get
            {
                if (string.IsNullOrEmpty(_aliasBaseName))
                {
                    return ParentExpression == null
                        ? "base"
                        : ParentExpression.AliasBaseName;
                }

                return _aliasBaseName;
            }
            set { _aliasBaseName = value; }
        }


        /// <summary>
        /// Blob and text columns allow DISTINCT only as timestamps. Example: with ForceTimeStamp
        /// set, AttributeType reports BlobType but IsTimeStamp reports TimeStamp, so the result is
        /// true.
        /// </summary>
        internal virtual bool AllowDistinct
        {
            get 
            {
                return (this.AttributeType != AttributeType.BlobType && this.AttributeType != AttributeType.TextType) 
                       || IsTimeStamp == Schema.AttributeTimeStamp.TimeStamp;
            }
        }

        /// <summary>
        /// -1 is the default length for expressions without a defined attribute length.
        /// </summary>
        internal virtual int AttributeLength => -1;

        internal virtual Schema.AttributePrimaryKey PrimaryKey => Schema.AttributePrimaryKey.NotPrimaryKey;

        internal virtual Schema.AttributeAllowNull AllowNull => Schema.AttributeAllowNull.AllowNull;

        internal virtual object DefaultValue
        {
            get { return null; }
        }

        internal virtual string DisplayName
        {
            get { return DataSetColumnName; }
        }

        internal virtual Guid ID
        {
            get { return Guid.Empty; }
        }

        /// <summary>
        /// Follows ForceTimeStamp, the same flag that makes AttributeType report BlobType.
        /// </summary>
        internal virtual Schema.AttributeTimeStamp IsTimeStamp
        {
            get { return ForceTimeStamp ? Schema.AttributeTimeStamp.TimeStamp : Schema.AttributeTimeStamp.NotTimeStamp; }
        }


        /// <summary>
        /// The node's operands. Clone gives each copy its own list, while MemberwiseClone alone
        /// would share it.
        /// </summary>
        public ParameterList Parameter { get; internal set; }

        internal bool ForceTimeStamp { get; set; }

        internal virtual string DataTableColumnName => DataSetColumnName;

        #endregion

        #region ToString

        /// <summary>
        /// Joins the CalculatedQuery of each parameter with ", ". Example: parameters a, b and c
        /// give "a, b, c", and an empty list gives "".
        /// </summary>
        internal string CalculatedQueryParameterList()
        {
            var firstParameter = true;
            var output = "";
            foreach (BaseExpression expr in Parameter)
            {
                if (firstParameter)
                {
                    output += expr.CalculatedQuery;
                    firstParameter = false;
                }
                else
                {
                    output += ", " + expr.CalculatedQuery;
                }
            }

            return output;
        }

        #endregion
    }

    /// <summary>
    /// Every overload returns the node unchanged and does not descend into it, so a subclass
    /// overrides only the node types it needs.
    /// </summary>
    public class BaseExpressionVisitor
    {
        public virtual BaseExpression Visit(AttributeExpression expression) => expression;
        public virtual BaseExpression Visit(BinaryOperatorExpression expression) => expression;
        public virtual BaseExpression Visit(BaseExpression expression) => expression;
        public virtual BaseExpression Visit(FunctionOperatorExpression expression) => expression;
        
        /// <summary>
        /// Visits the substituted expression in place of the alias node, ignores that visit's
        /// result, and returns the alias node itself. It throws InsteadOfNotSet when there is
        /// nothing to visit.
        /// </summary>
        public virtual BaseExpression Visit(TableAliasOperatorExpression expression)
        {
            if (expression.InsteadOfExpression != null)
                expression.InsteadOfExpression.AcceptVisitor(this);
            else
                throw ExpressionParserException.BuildException("InsteadOfNotSet", Array.Empty<object>());

            return expression;
        }

        public virtual BaseExpression Visit(LiteralExpression expression) => expression;
        public virtual BaseExpression Visit(UnaryOperatorExpression expression) => expression;
        public virtual BaseExpression Visit(SecurityFunctionOperatorExpression expression) => expression;
        internal virtual BaseExpression Visit(OrderByExpression expression) => expression;
        public virtual BaseExpression Visit(JoinExpression expression) => expression;
        public virtual BaseExpression Visit(IfDefFunctionOperatorExpression expression) => expression;
        public virtual BaseExpression Visit(SubFilterFunctionOperatorExpression expression) => expression;
    }
}
