using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// A period during which a ticket's escalation time stands still: it starts at PausedDate
    /// and lasts PausedMinutes. A class, so time zone casts change the instance in place.
    /// </summary>
    [DataContract]
    public class PausingPeriod
    {
        public PausingPeriod()
        {
        }

        public PausingPeriod(DateTime pausedDate, int pausedMinutes)
        {
            PausedDate = pausedDate;
            PausedMinutes = pausedMinutes;
        }

        [DataMember]
        public DateTime PausedDate { get; set; }

        [DataMember]
        public int PausedMinutes { get; set; }

        public void Deconstruct(out DateTime pausedDate, out int pausedMinutes)
        {
            pausedDate = PausedDate;
            pausedMinutes = PausedMinutes;
        }
    }
}
