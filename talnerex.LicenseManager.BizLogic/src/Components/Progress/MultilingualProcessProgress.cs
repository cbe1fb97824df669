using System;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.LicenseManager.BizLogic.Components.Progress
{
    /// <summary>
    /// A process progress that can hold multilingual messages.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class MultilingualProcessProgress
    {
        #region fields
        private MultilingualProcessStepCollection _steps = null;
        #endregion fields

        #region ctor
        /// <summary>
        /// Only default ctor.
        /// </summary>
        public MultilingualProcessProgress()
            : base()
        {
        }
        #endregion ctor

        #region properties
        /// <summary>
        /// Gets a collection of process steps indicating the progress.
        /// </summary>
        public MultilingualProcessStepCollection Steps
        {
            get
            {
                // Created on first access, so Steps never returns null and Localize works on an
                // empty progress.
                if (_steps == null)
                    _steps = new MultilingualProcessStepCollection();
                return _steps;
            }
        }

        public DateTime FinishDate
        {
            get;
            set;
        }
        #endregion properties

        #region methods
        /// <summary>
        /// Localizes a multilignual process progress into a regular process progress.
        /// </summary>
        /// <returns>The corresponding ProcessProgress</returns>
        public Common.DataContracts.ProcessProgress Localize()
        {
            Common.DataContracts.ProcessProgress result = new Common.DataContracts.ProcessProgress();

            foreach (MultilingualProcessStep step in this.Steps)
                result.Steps.Add(step.Localize());

            // Copied as is; if never set it stays DateTime.MinValue.
            result.FinishDate = this.FinishDate;

            return result;
        }
        #endregion methods
    }
}
