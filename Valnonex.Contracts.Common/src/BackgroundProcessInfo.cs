/*
 * A plain data record for one background process: identity, timing, initiator, status text,
 * progress, cancellation details and a payload.
 */
using System;

namespace Valnonex.Contracts.Common
{
    public class BackgroundProcessInfo
    {
        public Guid Id { get; set; }

        public virtual string OperationName { get; set; }

        public DateTime StartTime { get; set; }

        /// <summary>
        /// Stays null until the process finishes, because BackgroundProcess.IsFinished treats any
        /// value here as finished.
        /// </summary>
        public DateTime? FinishTime { get; set; }

        public Guid InitiatedBy { get; set; }

        public virtual string StatusDetails { get; set; }

        public int Progress { get; set; }

        public bool Cancelable { get; set; }

        public string CancellationUrl { get; set; }

        public int OperationStatus { get; set; }

        public bool IsExternal { get; set; }
        public object Data { get; set; }
        public string MessageData { get; set; }

        /// <summary>
        /// Defaults to Operation, with the enum value stored as an int.
        /// </summary>
        public int Type { get; set; } = (int)Valnonex.Contracts.Common.BackgroundProcessing.BackgroundProcessType.Operation;
        public bool IsLocalizable { get; set; } = true;
    }
}
