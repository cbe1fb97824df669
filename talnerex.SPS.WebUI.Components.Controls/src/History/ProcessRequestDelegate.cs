using System.Web;

namespace talnerex.SPS.WebUI.Components.Controls.History
{
    /// <summary>A handler's ProcessRequest, run asynchronously through BeginInvoke.</summary>
    public delegate void ProcessRequestDelegate(HttpContext context);
}
