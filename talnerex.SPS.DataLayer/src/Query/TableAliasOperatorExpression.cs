/*
 * An operator node for a bracket-style table alias function whose behaviour lives in a separate
 * function-expression-type object, created from the bracket function type with this node as its
 * owner. Most members forward to that object through TableAliasFunctionExpressionType, which casts
 * it with `as`. Reading InsteadOfExpression first places the replacement expression at this node's
 * position in the tree. Cloning copies the delegate object anew for the clone. Meaning is compared
 * by operator type, bracket type and each parameter in turn.
 */
using System;
using talnerex.SPS.DataLayer.Query.FunctionExpression;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query
{
    #region TableAliasOperatorExpression

    public class TableAliasOperatorExpression : BaseExpressionWithChilds
    {
        #region constructor

        /// <summary>
        /// Holds the operator type, bracket type, join data and child expression that many members
        /// of this node read and write.
        /// </summary>
        private FunctionExpressionType functionExpressionType;

        private TableAliasOperatorExpression()
        {
        }

        /// <summary>
        /// Constructs a TableAliasOperatorExpression
        /// </summary>
        public TableAliasOperatorExpression(BracketFunctionType bracketFunctionType) : this()
        {
            // This node is passed in as owner, so the delegate object is bound to this one node.
            functionExpressionType = FunctionExpressionType.GetBracketFunctionExpressionType(bracketFunctionType, this);
        }

        #endregion

        #region properties

        internal BaseExpression InsteadOfExpression
        {
            get
            {
                // On each read, the replacement takes this node's SubQueryAliasTable and
                // ParentExpression, so it can stand where this node sits in the tree.
                if (TableAliasFunctionExpressionType.InsteadOfExpression != null)
                {
                    TableAliasFunctionExpressionType.InsteadOfExpression.SubQueryAliasTable = SubQueryAliasTable;
                    TableAliasFunctionExpressionType.InsteadOfExpression.ParentExpression = ParentExpression;
                }
                return TableAliasFunctionExpressionType.InsteadOfExpression;
            }
        }

        #endregion

        #region public methodes

        internal virtual void CheckAndAddAttributeType()
        {
            TableAliasFunctionExpressionType.CheckAndAddAttributeType(this);
        }

        public override BaseExpression AcceptVisitor(BaseExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }

        public void AcceptVisitor(VisitorFunctionExpressionType visitor)
        {
            // Without a delegate object the visitor is skipped. OperatorExpression is set first so
            // the visitor knows which node it is working on.
            if (functionExpressionType != null)
            {
                visitor.OperatorExpression = this;
                functionExpressionType.AcceptVisitor(visitor);
            }
        }

        /// <summary>
        /// Always null here. Assignments are accepted and dropped.
        /// </summary>
        public override ObjectAttribute ObjectAttribute
        {
            get => null;
            internal set { }
        }

        internal override bool IsNMAttribute
        {
            get { return false; }
            set { }
        }

        internal override BaseExpression PostParse(
            string parseString,
            int parsePosition,
            out int outParsePosition)
        {
            return TableAliasFunctionExpressionType.PostParse(parseString, this, parsePosition, out outParsePosition);
        }

        /// <summary>
        /// The `as` cast yields null when the delegate is a different function expression type, and
        /// every member that dereferences it then throws a NullReferenceException.
        /// </summary>
        internal TableAliasFunctionExpressionType TableAliasFunctionExpressionType => functionExpressionType as TableAliasFunctionExpressionType;

        public override NodeType NodeType => NodeType.Attribute;

        #endregion

        #region internale Methodes

        internal override bool HasSameMeaning(BaseExpression compareExpression)
        {
            var compare = compareExpression as TableAliasOperatorExpression;
            if (compare == null) return false;
            // Rejects early on a different operator type, bracket type or parameter count, before
            // any per-parameter comparison.
            if (!(OperatorType == compare.OperatorType && BracketFunctionType == compare.BracketFunctionType &&
                  Parameter.Count == compare.Parameter.Count))
                return false;
            for (int i = 0; i < Parameter.Count; ++i)
            {
                BaseExpression exprLoop = Parameter[i];
                BaseExpression compareExprLoop = compare.Parameter[i];
                // A null parameter on either side counts as a mismatch, even when both sides are
                // null at the same index.
                if (exprLoop == null || compareExprLoop == null)
                    return false;
                if (!exprLoop.HasSameMeaning(compareExprLoop))
                    return false;
            }
            return true;
        }

        #endregion

        #region overridden methodes

        public override BaseExpression ConstructCopy(string parseString, ref int position)
        {
            // The new node is built from the bracket function type alone. Parameters are not
            // carried over here.
            return new TableAliasOperatorExpression(BracketFunctionType);
        }

        internal override BaseExpression Clone(int stackDepth = 0)
        {
            // base.Clone makes the copy. The delegate object is then cloned with the copy as its
            // owner, so the two nodes do not share join or child state.
            TableAliasOperatorExpression cloneExpression = base.Clone(stackDepth) as TableAliasOperatorExpression;
            cloneExpression.functionExpressionType = functionExpressionType.Clone(cloneExpression);
            return cloneExpression;
        }

        /// <summary>
        /// Both properties dereference functionExpressionType without a null check.
        /// </summary>
        public override OperatorType OperatorType => functionExpressionType.OperatorType;
        public BracketFunctionType BracketFunctionType => functionExpressionType.BracketFunctionType;

        internal override string CalculatedQuery
        {
            get
            {
                if (functionExpressionType != null)
                    return TableAliasFunctionExpressionType.CalculatedQuery(this);
                // Marker text returned when there is no delegate object.
                return " notSupported ";
            }
        }

        internal override HasUniqueResults HasUniqueResults
        {
            get
            {
                // Uniqueness is taken from the replacement expression when one exists. Each read
                // of InsteadOfExpression also rewires that expression's parent and alias table.
                if (InsteadOfExpression != null)
                    return InsteadOfExpression.HasUniqueResults;
                return base.HasUniqueResults;
            }
        }

        public override BaseExpression ChildExpression
        {
            get => TableAliasFunctionExpressionType.ChildExpression;
            set => TableAliasFunctionExpressionType.ChildExpression = value;
        }

        public override JoinType JoinType
        {
            get => TableAliasFunctionExpressionType.JoinType;
            set => TableAliasFunctionExpressionType.JoinType = value;
        }

        public override string JoinName
        {
            get => TableAliasFunctionExpressionType.JoinName;
            set => TableAliasFunctionExpressionType.JoinName = value;
        }

        internal override bool IsOperator => true;

        internal override IDataDefinition BaseObjectClass
        {
            get
            {
                // The first parameter with a non-null BaseObjectClass wins. With no parameters, or
                // none set, the result is null.
                foreach (var expr in Parameter)
                    if (expr.BaseObjectClass != null)
                        return expr.BaseObjectClass;
                return null;
            }
        }

        #endregion
    }

    #endregion
}
