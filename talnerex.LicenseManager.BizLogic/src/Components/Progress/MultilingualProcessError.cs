using System;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.LicenseManager.BizLogic.Components.Progress
{
    /// <summary>
    /// A multilingual process error holder
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class MultilingualProcessError
    {
        #region fields
        private string _details = null;
        private ResourceString _messageResId;
        #endregion fields

        #region ctor
        /// <summary>
        /// Params default ctor
        /// </summary>
        public MultilingualProcessError()
            : base()
        {
        }

        /// <summary>
        /// Create a new instance of ProcessError class.
        /// </summary>
        /// <param name="ex">The Exception that this process error object should represent.</param>
        public MultilingualProcessError(Exception ex)
            : this()
        {
            // Uses the exception text as the resource key, so Localize returns that text unless it
            // happens to match a resource.
            _messageResId = new ResourceString(ex.Message.Replace("{", "{{").Replace("}", "}}"));
            // Keeps the full exception, inner exceptions and stack trace included, as details.
            _details = ex.ToString();
        }

        /// <summary>
        /// Create a new instance of MultilingualProcessError class.
        /// </summary>
        /// <param name="messageResId">The multilingual message of this process error object.</param>
        public MultilingualProcessError(ResourceString messageResId)
            : this()
        {
            // Details stays null with this constructor.
            this._messageResId = messageResId;
        }
        #endregion ctor

        #region properties
        /// <summary>
        /// Gets/sets a description of the error from the nested exceptions.
        /// </summary>
        public string Details
        {
            get { return _details; }
            set { _details = value; }
        }

        /// <summary>
        /// Gets/sets the multilingual message of the error.
        /// </summary>
        public ResourceString Message
        {
            get { return _messageResId; }
            set { _messageResId = value; }
        }
        #endregion properties

        #region methods
        /// <summary>
        /// Localizes a multilignual process error into a regular process error.
        /// </summary>
        /// <returns>The corresponding ProcessError</returns>
        public Common.DataContracts.ProcessError Localize()
        {
            Common.DataContracts.ProcessError resultError = new Common.DataContracts.ProcessError();

            // Throws if Message is null, which is the case after the parameterless constructor
            // unless the property is set.
            resultError.Message = this.Message.ToString();
            resultError.Details = this.Details;

            return resultError;
        }
        #endregion methods
    }
}
