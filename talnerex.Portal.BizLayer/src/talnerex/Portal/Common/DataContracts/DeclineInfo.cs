using System;

namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// Who declined an order or booking, in which approval step, when, and the decider's comment
    /// (all empty when nothing was declined).
    /// </summary>
    public class DeclineInfo
    {
        public string Reason { get; set; }

        public string User { get; set; }

        public int Step { get; set; }

        public DateTime? Date { get; set; }
    }
}
