/*
 * Pairs a message string with a handler string in a mutable holder that only stores and returns
 * the two values.
 */
using System.Security.Permissions;
using System.Web;

namespace talnerex.SPS.WebUI.Components.Controls.MsgExchange
{
    #region MsgHandler
    /// <summary>
    /// Code access security demand: callers need at least Minimal ASP.NET hosting permission to use
    /// this class.
    /// </summary>
    [AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class MsgHandler
    {
        #region class attributes
        private string message;
        private string handler;
        #endregion

        #region properties
        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }
        public string Handler
        {
            get { return this.handler; }
            set { this.handler = value; }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Chains to the two-argument constructor, so both fields start as empty strings rather
        /// than null.
        /// </summary>
        public MsgHandler()
            : this("", "")
        { }

        /// <summary>
        /// Stores the arguments unchecked; null is accepted.
        /// </summary>
        public MsgHandler(string _message, string _handler)
        {
            this.message = _message;
            this.handler = _handler;
        }
        #endregion
    }
    #endregion
}
