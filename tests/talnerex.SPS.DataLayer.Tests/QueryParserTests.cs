/*
 * Feeds where-condition and column-list text to WhereExpressionParser and ColumnExpressionParser
 * and compares each tree, turned back into text, with an expected string. Render prints a node and
 * then its child path, RenderNode prints the node itself, and Arguments prints function
 * parameters. Together they expose operator grouping, join marks, bracketed conditions and
 * function names as the tree holds them. Find searches the same tree for literal nodes, so their
 * types and parameter flags can be checked.
 */
using System.Linq;
using talnerex.SPS.DataLayer.Query;
using Xunit;

namespace talnerex.SPS.DataLayer.Tests
{
    /// <summary>
    /// Parses query strings as the callers build them and checks the tree, written back in a short
    /// form: binary nodes in brackets, paths with their join marks, functions with their arguments.
    /// </summary>
    public class QueryParserTests
    {
        private static BaseExpression Where(string text) => new WhereExpressionParser().Parse(text);

        [Theory]
        // OR binds weakest, then AND, NOT, comparisons, + and -, * / %.
        [InlineData("A = 1 OR B <> 'x' AND NOT C LIKE 'a%'", "((A = 1) OR ((B <> 'x') AND NOT (C LIKE 'a%')))")]
        [InlineData("a + b * -c >= 10 % 3", "((a + (b * -c)) >= (10 % 3))")]
        [InlineData("(a OR b) AND c IS NOT NULL", "((a OR b) AND c IS NOT NULL)")]
        [InlineData("Flags & 4 = 4 And Name is null", "(((Flags & 4) = 4) AND Name IS NULL)")]
        public void Where_BindsOperatorsByPrecedence(string text, string expected)
        {
            Assert.Equal(expected, Render(Where(text)));
        }

        /// <summary>
        /// Join marks print as = for inner, &lt; for left and &gt; for right, followed by {name}
        /// when the join is named. Square brackets around names are dropped. An empty T() after a
        /// path reads as that path's Expression-ObjectID, while a bare T stays a plain name.
        /// </summary>
        [Theory]
        [InlineData("[BASE-1].ID='{1}'", "(BASE-1.ID = '{1}')")]
        [InlineData("Software.=LicensesValidFrom.<GlobalSoftware.ID = @g", "(Software.=LicensesValidFrom.<GlobalSoftware.ID = @g)")]
        [InlineData("[staging].={R1}innerid.={R2}JOIN([Cls], L.[Expression-ObjectId]=R.Staging).=ID = 1",
            "(staging.={R1}innerid.={R2}Join(Cls, (L.Expression-ObjectId = R.Staging)).=ID = 1)")]
        [InlineData("Target.T(SPSAssetClassBase)[Host IS NULL AND [ID] <> '{0}']",
            "Target.TOperator(SPSAssetClassBase)[(Host IS NULL AND (ID <> '{0}'))]")]
        [InlineData("baseOU.T(SPSCommonClassBase)[=Recursive(OU).ID = @ou]", "baseOU.TOperator(SPSCommonClassBase)[=(Recursive(OU).ID = @ou)]")]
        [InlineData("T.ID = base.T() OR x = T", "((T.ID = base.Expression-ObjectID) OR (x = T))")]
        [InlineData("COUNT(SC.*) > 0", "(Count(SC.*) > 0)")]
        public void Where_ReadsPathsJoinsAndConditions(string text, string expected)
        {
            Assert.Equal(expected, Render(Where(text)));
        }

        /// <summary>
        /// Keywords become node kinds: NOT IN becomes NotIn, and IN with a list or a subquery
        /// becomes In. A CASE without a subject becomes CaseSearch, and one with a subject becomes
        /// CaseSimple. Names like Left, ANDROID or a bracketed [Count] stay attribute names.
        /// </summary>
        [Theory]
        [InlineData("ABS(ISNULL(CAST(Software.Version, integer), 1) - @v) > 2", "(Abs((IsNull(Cast(Software.Version, integer), 1) - @v)) > 2)")]
        [InlineData("Not exists(subquery(Cls as a, a.ID, a.id = base.[Owner]))", "NOT Exists(SubQuery(Cls AS a, a.ID, (a.id = base.Owner)))")]
        [InlineData("State not in (1, 2) AND OU IN SUBQUERY(X AS ou, ou.Child, ou.Parent IN (@ous))",
            "(NotIn(State, 1, 2) AND In(OU, SubQuery(X AS ou, ou.Child, In(ou.Parent, @ous))))")]
        [InlineData("SUM(a) = DATEPART(day, GETDATE())", "(Sum(a) = DatePart(day, GetDate()))")]
        [InlineData("CASE WHEN ID = 'x' THEN NULL ELSE Parent END = 1", "(CaseSearch(WHEN (ID = 'x') THEN NULL, ELSE Parent) = 1)")]
        [InlineData("case State when 1 then 'a' end", "CaseSimple(State, WHEN 1 THEN 'a')")]
        [InlineData("Left = 1 AND [Count] > 0 AND ANDROID = 2", "(((Left = 1) AND (Count > 0)) AND (ANDROID = 2))")]
        public void Where_ReadsFunctionsCaseAndKeywordLikeNames(string text, string expected)
        {
            Assert.Equal(expected, Render(Where(text)));
        }

        [Fact]
        public void Where_TypesLiteralsAndCollectsParameters()
        {
            // The string literal keeps its doubled quote as written and 42 is typed as int.
            // 3000000000, above int's maximum of 2147483647, is typed as long, and the parameter
            // @Id as Unknown.
            var tree = (BinaryOperatorExpression)Where("A = 'it''s' OR B = 42 OR C = 1.5 OR D = 3000000000 OR E = @Id");
            var literals = new[] { "'it''s'", "42", "1.5", "3000000000", "@Id" }
                .Select(v => Find<LiteralExpression>(tree, l => (string)l.Value == v)).ToArray();

            Assert.Equal(new[] { AttributeType.StringType, AttributeType.IntType, AttributeType.FloatType, AttributeType.LongType, AttributeType.Unknown },
                literals.Select(l => l.AttributeType).ToArray());
            // @Id is flagged both as a parameter and as one written in the text. The root
            // registers that same node under its name.
            Assert.True(literals[4].IsParameter && literals[4].ExplicitParameter);
            Assert.Same(literals[4], tree.AsqlParameter["@Id"]);
        }

        [Fact]
        public void Columns_NameEachColumnByAliasOrText()
        {
            // Each column name comes from its alias where one is given, else from the column's own
            // text, so COUNT(*) keeps its spelling. The alias [Count] loses its brackets.
            ExpressionTable columns = new ColumnExpressionParser().Parse("ID as Inner, Owner.Name AS [Count], COUNT(*), T(Base).[Count] - @n AS T");

            Assert.Equal(new[] { "Inner", "Count", "COUNT(*)", "T" }, Enumerable.Range(0, columns.Count).Select(i => columns[i].DataSetColumnName));
            Assert.Equal("Owner.Name", Render(columns["Count"]));
            Assert.Equal("(TOperator(Base).Count - @n)", Render(columns["T"]));
            Assert.True(columns["T"].AsqlParameter.ContainsKey("@n"));
        }

        /// <summary>
        /// Blank where text gives a null tree rather than an empty node, and an empty column list
        /// gives no columns.
        /// </summary>
        [Fact]
        public void EmptyText_GivesNoCondition()
        {
            Assert.Null(Where("  "));
            Assert.Equal(0, new ColumnExpressionParser().Parse("").Count);
        }

        /// <summary>
        /// The cases are a missing operand, an unclosed bracket, quote, CASE or call, an empty path
        /// step, an unknown operator, a trailing token, an empty list item, and an unclosed join
        /// name.
        /// </summary>
        [Theory]
        [InlineData("A = ")]
        [InlineData("(A = 1")]
        [InlineData("A = 'x")]
        [InlineData("A. = 1")]
        [InlineData("A ? B")]
        [InlineData("A = 1 B")]
        [InlineData("CASE WHEN a = 1 THEN b")]
        [InlineData("COUNT(a")]
        [InlineData("a IN (1,)")]
        [InlineData("a.={R1 = 1")]
        public void Where_BadSyntax_RaisesExpressionParserException(string text)
        {
            Assert.Throws<ExpressionParserException>(() => Where(text));
        }

        /// <summary>
        /// The cases are an AS with no name, the same name repeated in another case, and an extra
        /// word after an alias.
        /// </summary>
        [Theory]
        [InlineData("ID as")]
        [InlineData("Name, name")]
        [InlineData("Name AS X Y")]
        public void Columns_BadList_RaisesExpressionParserException(string text)
        {
            Assert.Throws<ExpressionParserException>(() => new ColumnExpressionParser().Parse(text));
        }

        #region tree writer

        /// <summary>
        /// Depth-first search for the first node of type T that passes match. It checks the node
        /// itself, then each parameter in order, then the child path, except that an attribute's
        /// child path is not followed.
        /// </summary>
        private static T Find<T>(BaseExpression expression, System.Func<T, bool> match) where T : BaseExpression
        {
            if (expression is T found && match(found)) return found;
            return Parameters(expression).Where(p => p != null).Select(p => Find(p, match)).FirstOrDefault(f => f != null)
                   ?? (expression is BaseExpressionWithChilds withChilds && withChilds.ChildExpression != null && !(expression is AttributeExpression)
                       ? Find(withChilds.ChildExpression, match) : null);
        }

        /// <summary>
        /// The node's own text comes first. A child that is itself a path follows after a dot; any
        /// other child, such as a condition, follows in square brackets, each with the join mark in
        /// front. So Target.T(X)[cond] renders as Target, then .TOperator(X), then [(cond)].
        /// </summary>
        private static string Render(BaseExpression expression)
        {
            string text = RenderNode(expression);
            if (expression is BaseExpressionWithChilds path && path.ChildExpression != null)
            {
                // With no join type and no name this is empty, so a plain path step shows only the
                // dot.
                string join = (path.JoinType == JoinType.InnerJoin ? "=" : path.JoinType == JoinType.LeftJoin ? "<" : path.JoinType == JoinType.RightJoin ? ">" : "") +
                              (path.JoinName != null ? "{" + path.JoinName + "}" : "");
                text += path.ChildExpression is BaseExpressionWithChilds
                    ? "." + join + Render(path.ChildExpression)
                    : "[" + join + Render(path.ChildExpression) + "]";
            }
            return text;
        }

        private static string RenderNode(BaseExpression expression)
        {
            switch (expression)
            {
                case BinaryOperatorExpression binary:
                    // The operator text is taken from Operators at the numeric value of
                    // BinaryOperatorSubType. A THEN pair is the one binary node printed without
                    // brackets, so WHEN x THEN y reads as written.
                    string op = binary.OperatorType == OperatorType.Then ? "THEN" : Operators[(int)binary.BinaryOperatorSubType];
                    string pair = Render(binary.LeftExpression) + " " + op + " " + Render(binary.RightExpression);
                    return binary.OperatorType == OperatorType.Then ? pair : "(" + pair + ")";
                case UnaryOperatorExpression unary:
                    string operand = Render(unary.Expression);
                    switch (unary.OperatorType)
                    {
                        case OperatorType.Not: return "NOT " + operand;
                        case OperatorType.Minus: return "-" + operand;
                        case OperatorType.When: return "WHEN " + operand;
                        case OperatorType.Else: return "ELSE " + operand;
                        // Any other unary kind is read as a null test: IS NULL for the IsNull
                        // subtype, IS NOT NULL otherwise.
                        default: return operand + (unary.UnaryOperatorSubType == UnaryOperatorSubType.IsNull ? " IS NULL" : " IS NOT NULL");
                    }
                case LiteralExpression literal:
                    return literal.Value.ToString();
                case AttributeExpression attribute:
                    return attribute.AttributeName;
                case TableAliasOperatorExpression alias:
                    // Prints the bracket function type with its arguments, which is how T(Base)
                    // reads as TOperator(Base).
                    return alias.BracketFunctionType + Arguments(alias);
                case FunctionOperatorExpression function:
                    // The first type that is set names the function, checked in order In,
                    // aggregate, bracket, then OperatorType. So IN prints In and COUNT prints
                    // Count.
                    string name = function.InFunctionType != InFunctionType.NoInFunctionType ? function.InFunctionType.ToString()
                        : function.AggregateFunctionType != AggregateFunctionType.NoAggregateFunctionType ? function.AggregateFunctionType.ToString()
                        : function.BracketFunctionType != BracketFunctionType.NoBracketFunctionType ? function.BracketFunctionType.ToString()
                        : function.OperatorType.ToString();
                    return name + Arguments(function);
            }
            // An unhandled node kind prints as ? plus its class name, so it shows up in the failed
            // comparison instead of throwing.
            return "?" + expression.GetType().Name;
        }

        /// <summary>
        /// Indexed by the numeric value of BinaryOperatorSubType, so the order must follow that
        /// enum, with slot 0 empty.
        /// </summary>
        private static readonly string[] Operators =
            { "", "+", "-", "*", "/", "%", "=", "<>", ">", "<", ">=", "<=", "LIKE", "AND", "OR", "^", "&", "|" };

        private static System.Collections.Generic.IEnumerable<BaseExpression> Parameters(BaseExpression expression)
        {
            return Enumerable.Range(0, expression.Parameter.Count).Select(i => expression.Parameter[i]);
        }

        /// <summary>
        /// An argument with an alias prints it after AS, as in SubQuery(Cls AS a, ...).
        /// </summary>
        private static string Arguments(BaseExpression function)
        {
            return "(" + string.Join(", ", Parameters(function).Select(p =>
                Render(p) + (string.IsNullOrEmpty(p.DataSetColumnName) ? "" : " AS " + p.DataSetColumnName))) + ")";
        }

        #endregion
    }
}
