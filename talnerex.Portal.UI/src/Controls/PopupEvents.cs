/*
 * Holds the client-side show and hide handlers of a popup and turns them into the text that Popup
 * passes as the last argument of its client-side talnerex.Popup constructor. It is Serializable
 * because Popup keeps it in view state.
 */
using System;

using System.Text;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// PopupEvents class
    /// Contains all possible used events for popup control
    /// </summary>
    [Serializable]
    public class PopupEvents
    {
        public string OnClientShow
        {
            get;set;
        }

        public string OnClientHide
        {
            get; set;
        }

        /// <summary>
        /// Serialize event description to json
        /// </summary>
        /// <returns>json</returns>
        public string SerializeToJson()
        {
            // With OnClientShow f and OnClientHide g the result is '({show: f,hide: g})', with
            // only g it is '({hide: g})', and with neither it is the literal null.
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(OnClientShow))
            {
                sb.Append("show: " + OnClientShow);
            }

            if (!String.IsNullOrEmpty(OnClientHide))
            {
                if (sb.Length > 0) sb.Append(",");
                sb.Append("hide: " + OnClientHide);
            }

            if (sb.Length > 0)
            {
                sb.Insert(0, "'({");
                sb.Append("})'");
            }
            else
            {
                sb.Append("null");
            }

            return sb.ToString();
        }
    }
}
