/*
 * Walks attribute paths, joins and table alias operators and sets a flag when any of them carries
 * the archive join name. The flag is only ever set and never cleared, so it covers everything the
 * instance has visited.
 */
using System;

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Finds out whether an expression joins under the name "archive" (any case), which reads the
    /// joined rows from the archive.
    /// </summary>
    public class VisitorCheckArchivingJoinName : VisitorOnlyAttribute
    {
        internal const string ArchivingJoinName = "archive";

        public bool HasArchivingJoin { get; private set; }

        private void Check(string joinName)
        {
            // A null join name compares unequal and leaves the flag as it is.
            if (string.Equals(joinName, ArchivingJoinName, StringComparison.OrdinalIgnoreCase)) HasArchivingJoin = true;
        }

        public override BaseExpression Visit(AttributeExpression expression)
        {
            Check(expression.JoinName);
            expression.ChildExpression?.AcceptVisitor(this);
            return expression;
        }

        public override BaseExpression Visit(JoinExpression expression)
        {
            Check(expression.JoinName);
            expression.ChildExpression?.AcceptVisitor(this);
            return expression;
        }

        public override BaseExpression Visit(TableAliasOperatorExpression expression)
        {
            Check(expression.JoinName);
            // A table alias operator continues into its replacement, not into its parameters.
            expression.InsteadOfExpression?.AcceptVisitor(this);
            return expression;
        }
    }
}
