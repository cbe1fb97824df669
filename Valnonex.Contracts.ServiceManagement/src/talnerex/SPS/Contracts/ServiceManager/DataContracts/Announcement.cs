using System;
using System.Data;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// A current announcement as shown to the user, read from a row with the Subject, Message and
    /// CreatedDate columns. Empty values give null text and DateTime.MinValue.
    /// </summary>
    [DataContract]
    public class Announcement
    {
        public Announcement()
        {
        }

        public Announcement(DataRow row)
        {
            Subject = row["Subject"] as string;
            Message = row["Message"] as string;
            CreatedDate = row["CreatedDate"] is DateTime date ? date : DateTime.MinValue;
        }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }
    }
}
