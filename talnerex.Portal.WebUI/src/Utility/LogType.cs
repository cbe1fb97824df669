/*
 * Names four log levels with fixed values 0 to 3, WARN coming after ERROR.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using log4net;

namespace talnerex.Portal.WebUI.Utility
{
    public enum LogType
    {
        DEBUG = 0,
        INFO = 1,
        ERROR = 2,
        WARN = 3
    }
}
