using System;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// One announcement of the home page ticker (see <see cref="Announcement"/>).
    /// </summary>
    [Serializable]
    public class AnnouncementInfo
    {
        public string Subject { get; set; }

        /// <summary>The message as HTML.</summary>
        public string Message { get; set; }

        /// <summary>Creation time in the user's time zone; null when unknown.</summary>
        public DateTime? CreatedOn { get; set; }

        /// <summary>Page with the announcement's details; empty for none.</summary>
        public string AnnouncementDetailsUrl { get; set; }
    }
}
