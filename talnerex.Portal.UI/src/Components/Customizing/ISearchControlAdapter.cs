using talnerex.Portal.UI.Components;

namespace talnerex.Portal.UI.Components.Customizing
{
    /// <summary>
    /// Hook for changing the where condition of a search control.
    /// </summary>
    public interface ISearchControlAdapter
    {
        /// <summary>
        /// Adjust the search where condition
        /// </summary>
        /// <param name="baseWhereExpression">search where expression from the Request object </param>
        string AdjustWhereExpression(string baseWhereExpression);
    }
}
