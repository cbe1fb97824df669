/*
 * Holds the decisions gathered in one pass: booking ids to approve, booking ids to decline, a
 * reason text and an attachment folder, each kept in a plain field with a get and set property.
 */
using System;
using System.Collections.Generic;

namespace talnerex.Portal.WebUI.Wizards.Decide {
    [Serializable]
    public class DecideInfo {
        /// <summary>
        /// Both lists start empty rather than null, though their setters accept any list, including
        /// null.
        /// </summary>
        List<Guid> _bookingToDecline = new List<Guid>();
        List<Guid> _bookingToApprove = new List<Guid>();
        string _attachmentFolder;

        private string _reason;

        public string Reason {
            get { return _reason; }
            set { _reason = value; }
        }

        public List<Guid> BookingToApprove {
            get { return _bookingToApprove; }
            set { _bookingToApprove = value; }
        }

        public List<Guid> BookingToDecline {
            get { return _bookingToDecline; }
            set { _bookingToDecline = value; }
        }

        public string AttachmentFolder {
            get { return _attachmentFolder; }
            set { _attachmentFolder = value; }
        }
    }
}
