/*
 * Implements the T function of the query parser. PostParse reads the text after the name and makes
 * T a plain attribute, makes an empty T() the Expression-ObjectID attribute, or leaves a call with
 * arguments as given. Once FromClass and ToClass are set, InsteadOfExpression lazily builds and
 * caches a Join matching both classes on Expression-ObjectID. Reset clears that cache, and Clone
 * deep-copies it.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
    using talnerex.SPS.DataLayer.Query.TokenParser;

    public class TOperatorFunctionExpressionType : TableAliasFunctionExpressionType
    {
        private TableAliasOperatorExpression _insteadOfExpression;

        internal TOperatorFunctionExpressionType(BaseExpression containingFunctionExpression)
            : base(containingFunctionExpression)
        {
            this._insteadOfExpression = null;
        }

        internal override void Reset(BaseExpression containingFunctionExpression)
        {
            // Drops the cached join so the next InsteadOfExpression access rebuilds it from the
            // current classes.
            _insteadOfExpression    = null;
            base.Reset(containingFunctionExpression);
        }

        internal override string FunctionName
        {
            get { return "T"; }
        }

        internal override FunctionExpressionType Clone(BaseExpression containingFunctionExpression)
        {
            // MemberwiseClone is shallow, so the cached join and the child would be shared with
            // the original; both are cloned separately and the copy is attached to the new
            // containing expression.
            var returnValue = this.MemberwiseClone() as TOperatorFunctionExpressionType;
            if (this._insteadOfExpression != null) returnValue._insteadOfExpression = this._insteadOfExpression.Clone(0) as TableAliasOperatorExpression;
            if (this.ChildExpression != null) returnValue.ChildExpression = this.ChildExpression.Clone(0);
            returnValue.ContainingFunctionExpression = containingFunctionExpression;
            return returnValue;
        }

        /// <summary>
        /// For "T()" the result is the Expression-ObjectID attribute and outParsePosition lands one
        /// past the ')'. For "T(x)" the given expression is returned, and with no '(' a new "T"
        /// attribute is returned; in both of those cases outParsePosition stays at parsePosition,
        /// so parsing resumes right after the name.
        /// </summary>
        internal override BaseExpression PostParse(string parseString, TableAliasOperatorExpression expression, int parsePosition, out int outParsePosition)
        {
            // search for (<object reference to self>)
            outParsePosition = parsePosition;

            // we ignore any parameter if they are given
            int currentPosition = parsePosition;
            if (WhiteSpaceParser.SkipWhiteSpace(parseString, ref currentPosition))
                ++currentPosition;

            // T at the end of the text is a plain attribute as well.
            if (currentPosition >= parseString.Length || parseString[currentPosition] != '(')
                // return as is if we have no open
                return new AttributeExpression(this.FunctionName);

            ++currentPosition;
            if (WhiteSpaceParser.SkipWhiteSpace(parseString, ref currentPosition))
                ++currentPosition;
            if (currentPosition < parseString.Length && parseString[currentPosition] == ')')
            {
                // if the next token is a self reference close of the function -> then replace with expression-objectid
                outParsePosition = currentPosition + 1;
                return new AttributeExpression("Expression-ObjectID");
            }
            else
                return expression;
        }

        internal override BracketFunctionType BracketFunctionType
        {
            get { return BracketFunctionType.TOperator; }
        }

        internal override BaseExpression InsteadOfExpression
        {
            get
            {
                // Without both classes no join can be built; null is returned and nothing is
                // cached, so a later access tries again.
                if (this.FromClass == null || this.ToClass == null) return null;
                if (_insteadOfExpression == null)
                {
                    // FromClass is checked before ToClass, so when both lack Expression-ObjectID
                    // the error names FromClass; a class used in no type gets a different message
                    // key.
                    if (!this.FromClass.AttributeTable.Contains("Expression-ObjectID"))
                    {
                        if (FromClass.UsedInTypeTable.Count == 0)
                        {
                            throw ExpressionParserException.BuildException("TOpClassInNoType", this.FromClass.Name);
                        }
                        throw ExpressionParserException.BuildException("TOpNoExpressioncolumn", this.FromClass.Name);
                    }
                    if (!this.ToClass.AttributeTable.Contains("Expression-ObjectID"))
                    {
                        if (ToClass.UsedInTypeTable.Count == 0)
                        {
                            throw ExpressionParserException.BuildException("TOpClassInNoType", this.ToClass.Name);
                        }
                        throw ExpressionParserException.BuildException("TOpNoExpressioncolumn", this.ToClass.Name);
                    }

                    // The join takes the ToClass name as its first parameter and
                    // L.Expression-ObjectID = R.Expression-ObjectID as its second, and is based on
                    // the expression that contained the T call.
                    _insteadOfExpression	= new TableAliasOperatorExpression(BracketFunctionType.Join) { BasedOnExpression = this.ContainingFunctionExpression };
                    _insteadOfExpression.Parameter.Insert(0, new AttributeExpression(this.ToClass.Name));
                    _insteadOfExpression.Parameter.Insert(1, new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.Equal)
                    {
                        LeftExpression		= new AttributeExpression("L") { ChildExpression = new AttributeExpression("Expression-ObjectID") },
                        RightExpression		= new AttributeExpression("R") { ChildExpression =  new AttributeExpression("Expression-ObjectID") }
                    });
                    SetContextOfInsteadOfExpression();
                    // Child and parent come from the T call so the join takes its place in the
                    // tree; the cache keeps the ChildExpression reference present at first access
                    // until Reset.
                    _insteadOfExpression.ChildExpression = ChildExpression;
                    _insteadOfExpression.ParentExpression	= ContainingFunctionExpression.ParentExpression;
                }
                return _insteadOfExpression;
            }
        }

        public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
        {
            visitor.Visit(this);
            // Reading InsteadOfExpression here can build the join and so can throw the parser
            // exceptions above; without a base visitor the join is not walked at all.
            if ((InsteadOfExpression != null) && (visitor.BaseVisitor != null)) InsteadOfExpression.AcceptVisitor(visitor.BaseVisitor);
        }
    }
}
