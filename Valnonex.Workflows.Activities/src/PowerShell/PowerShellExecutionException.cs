using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Runtime.Serialization;

namespace Valnonex.Workflows.Activities.PowerShell
{
    /// <summary>
    ///     This class class represents the exceptions, which occur due to error in PowerShell Execution.
    /// </summary>
    [Serializable]
    public class PowerShellExecutionException : Exception
    {
        private readonly Exception _failReason;

        /// <summary>
        ///     Collection of the Error Records.
        /// </summary>
        private readonly ReadOnlyCollection<ErrorRecord> _errorRecords;

        /// <summary>
        /// Built once in the constructor, so Message does not rebuild the text on each read.
        /// </summary>
        private readonly string _message;

        /// <summary>
        ///     Initializes a new instance of the <see cref="PowerShellExecutionException" /> class.
        /// </summary>
        public PowerShellExecutionException()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PowerShellExecutionException" /> class.
        /// </summary>
        /// <param name="reason"> The reason or exception thrown by the PowerShell Runspace.</param>
        /// <param name="errors"> list of all the error's raised because the PowerShell execution.</param>
        public PowerShellExecutionException(Exception reason, Collection<ErrorRecord> errors)
        {
            // Set the error record internally
            _failReason = reason;
            // Wraps errors without copying, so later changes to that collection show through here.
            // A null errors throws here.
            _errorRecords = new ReadOnlyCollection<ErrorRecord>(errors);
            // Must run after _failReason is assigned, because GetMessage reads the FailReason
            // property rather than its reason argument.
            _message = GetMessage(reason, errors);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PowerShellExecutionException" /> class.
        /// </summary>
        /// <param name="serializeInfo"> The serialized object data.</param>
        /// <param name="context"> The source or destination of the serialization.</param>
        /// <exception cref="System.ArgumentNullException">serializeInfo</exception>
        protected PowerShellExecutionException(SerializationInfo serializeInfo, StreamingContext context)
            : base(serializeInfo, context)
        {
            if (serializeInfo == null)
                throw new ArgumentNullException("serializeInfo");

            // Required otherwise System.Runtime.Serialization.SerializationException will be thrown.
            _failReason = (Exception) serializeInfo.GetValue("FailReason", typeof(Exception));

            // Get the list of error records
            _errorRecords =
                (ReadOnlyCollection<ErrorRecord>)
                    serializeInfo.GetValue("ErrorRecords", typeof(ReadOnlyCollection<ErrorRecord>));
        }

        /// <summary>
        ///     Gets the list of error record.
        /// </summary>
        /// <value>
        ///     The error records.
        /// </value>
        public ReadOnlyCollection<ErrorRecord> ErrorRecords
        {
            get
            {
                if (_errorRecords != null)
                {
                    return _errorRecords;
                }

                // Callers never get null. When the parameterless constructor was used, an empty
                // collection is also what gets serialized.
                return new ReadOnlyCollection<ErrorRecord>(new Collection<ErrorRecord>());
            }
        }

        /// <summary>
        ///     Gets Exception or the reason that caused this exception.
        /// </summary>
        /// <value>
        ///     The failure reason.
        /// </value>
        public Exception FailReason
        {
            get { return _failReason; }
        }

        /// <summary>
        ///     Gets a message that describes the current exception.
        /// </summary>
        public override string Message
        {
            get { return _message; }
        }

        /// <summary>
        /// Matches the security attribute of the overridden Exception.GetObjectData.
        /// </summary>
        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // These keys must match the names read back in the serialization constructor.
            info.AddValue("FailReason", FailReason, typeof(Exception));
            info.AddValue("ErrorRecords", ErrorRecords, typeof(ReadOnlyCollection<ErrorRecord>));
        }

        private string GetMessage(Exception reason, System.Collections.Generic.IEnumerable<ErrorRecord> errors)
        {
            var sb = new System.Text.StringBuilder();
            if (reason != null)
                sb.Append(FailReason);
            // The reason's text comes first with no separator, then each record's exception text
            // on its own line, with a trailing newline. For reason "X" and records "A", "B" the
            // message is "XA", newline, "B", newline. An empty errors adds only the newline.
            sb.AppendLine(string.Join(Environment.NewLine, errors.Select(item => item.Exception.ToString()).ToArray()));
            return sb.ToString();
        }
    }
}
