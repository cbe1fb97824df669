/*
 * Event data pairing a progress message with its type, both set once by the constructor and
 * exposed read-only.
 */
namespace talnerex.SPS.Utility.Progress
{
    public class ProgressMessageEventArgs : ProgressEventArgs
    {
        private ProgressMessageType _messageType;
        private string _message;

        /// <summary>
        /// Stores both arguments unchecked, so a null message reaches readers as null.
        /// </summary>
        public ProgressMessageEventArgs(string message, ProgressMessageType messageType)
        {
            this._message = message;
            this._messageType = messageType;
        }

    public ProgressMessageType MessageType
        {
            get { return this._messageType; }
        }

    public string Message
        {
            get { return _message; }
        }
    }
}
