#region Using

using System;

#endregion

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    /// <summary>
    /// Exception to indicate that an \parameter{DataObject} is not in a valid state to be saved.
    /// </summary>
    public class DataObjectInvalidException : Exception
    {
        /// <summary>
        /// The only constructor, so every throw supplies a message and cause, both passed unchanged
        /// to Exception.
        /// </summary>
        public DataObjectInvalidException(string message, Exception innerException) 
            : base(message, innerException) 
        {}
    }
}
