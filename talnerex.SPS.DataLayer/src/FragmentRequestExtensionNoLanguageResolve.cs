/*
 * Switches off language resolving for each attribute expression without a child that is added to
 * the observed expression table. Other expressions are ignored, no additional fragment is built,
 * and removals change nothing.
 */
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Query;

// ReSharper disable once CheckNamespace
namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// Disables the Language Resolving for Properties.
    /// </summary>
    public class FragmentRequestExtensionNoLanguageResolve : FragmentRequestExtension, IExpressionTableObserver
    {
        #region internal

        internal override bool BuildsAdditionalFragments
        {
            get { return false; }
        }

        #endregion internal

        #region IExpressionTableObserver Members

        void IExpressionTableObserver.OnAdd(BaseExpression expression, string key, int index)
        {
            AttributeExpression attributeExpression = expression as AttributeExpression;
            if (attributeExpression == null)
            {
            }
            else if (attributeExpression.ChildExpression == null && attributeExpression.DoLanguageResolve)
            {
                // Only expressions that would otherwise resolve are changed.
                attributeExpression.InternalDoLanguageResolve = false;
            }
        }

        void IExpressionTableObserver.OnRemove(BaseExpression expression, string key, int index)
        {
        }

        #endregion
    }
}
