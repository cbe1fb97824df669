/*
 * Serializable announcement fields that AnnouncementInfo inherits: subject, message, a visibility
 * setting, a restriction flag and an optional time window.
 */
using System;
using System.Runtime.Serialization;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class AnnouncementBaseInfo
    {
        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public AnnouncementVisibility Visibility { get; set; }

        /// <summary>
        /// Both bounds are nullable, so either end of the window may be left open.
        /// </summary>
        [DataMember]
        public DateTime? VisibleFrom { get; set; }

        [DataMember]
        public DateTime? VisibleUntil { get; set; }

        [DataMember]
        public bool IsRestricted { get; set; }
    }
}
