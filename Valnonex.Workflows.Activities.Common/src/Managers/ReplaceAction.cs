/*
 * Base for regex-driven HTML rewrites: subclasses supply the match handler and override whichever
 * Run overload they use, while the base overloads return null and an empty string.
 */
using System;
using System.Text.RegularExpressions;


namespace Valnonex.Workflows.Activities.Common.Managers
{
    public abstract class ReplaceAction
    {
        public virtual HtmlPrototype Run(Guid activityId, string propertyName, int culture, string htmlPrototype)
        {
            return null;
        }

        public virtual string Run(string htmlPrototype)
        {
            return string.Empty;
        }

        protected abstract string ReplaceActionHandler(Match m);
    }
}
