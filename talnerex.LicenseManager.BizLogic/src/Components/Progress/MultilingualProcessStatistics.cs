using System;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.LicenseManager.BizLogic.Components.Progress
{
    /// <summary>
    /// Process statistics that can hold multilingual messages.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class MultilingualProcessStatistics
    {
        #region fields
        private MultilingualProcessItemCollection _details = null;
        #endregion fields

        #region ctor
        /// <summary>
        /// Only default ctor.
        /// </summary>
        public MultilingualProcessStatistics()
            : base()
        {
        }
        #endregion ctor

        #region properties
        /// <summary>
        /// Gets a collection of process items holding the details.
        /// </summary>
        public MultilingualProcessItemCollection Details
        {
            get
            {
                // Created on first access, so Details never returns null; with no items Localize
                // returns empty statistics.
                if (_details == null)
                    _details = new MultilingualProcessItemCollection();
                return _details;
            }
        }
        #endregion properties

        #region methods
        /// <summary>
        /// Localizes multilignual process statistics into regular process statistics.
        /// </summary>
        /// <returns>The corresponding ProcessStatistics</returns>
        public Common.DataContracts.ProcessStatistics Localize()
        {
            Common.DataContracts.ProcessStatistics result = new Common.DataContracts.ProcessStatistics();

            // Items are localized one by one in collection order.
            foreach (MultilingualProcessItem item in this.Details)
                result.Details.Add(item.Localize());

            return result;
        }
        #endregion methods
    }
}
