using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.History.Installer
{
    /// <summary>
    /// Installs and updates the history (archive) database schema. The implementation is an
    /// installer assembly loaded by name at run time; without it these steps are skipped.
    /// </summary>
    public interface IHistoryInstaller
    {
        void CheckAndUpdateProductionSchema(string connectionString, string historyDbSchema);

        void CheckAndUpdateSchema(string connectionString);
    }

    /// <summary>
    /// Raised by the history installer when the history schema cannot be updated.
    /// </summary>
    [Serializable]
    public class HistoryUpdateException : Exception
    {
        public HistoryUpdateException(string message) : base(message)
        {
        }

        public HistoryUpdateException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected HistoryUpdateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
