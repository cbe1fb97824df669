#region

using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.BizLayer.Client.Tasks.Contexts;

#endregion

namespace talnerex.SPS.WebUI.Components.Controls.Grids
{
    /// <summary>
    /// Provides a search-page data context to tasks running in fragment context.
    /// </summary>
    public class ContextBaseGrid : ITaskDataProvider
    {
        #region Implementation of ITaskDataProvider

        /// <summary>
        /// gets or sets the data context
        /// </summary>
        public DataContext DataContext
        {
            get
            {
                return _context;
            }

            set
            {
                // The cast throws InvalidCastException for any context that is not a
                // SearchPageContext.
                _context = (SearchPageContext)value;
            }
        }

        /// <summary>
        /// gets the execution context
        /// </summary>
        public TaskExecutionContext ExecutionContext
        {
            // Always Fragment, whatever context is assigned.
            get { return TaskExecutionContext.Fragment; }
        }

        #endregion

        /// <summary>
        /// the data context
        /// </summary>
        private SearchPageContext _context = new SearchPageContext();
    }
}
