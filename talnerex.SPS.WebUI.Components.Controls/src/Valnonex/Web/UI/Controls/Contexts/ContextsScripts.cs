using Valnonex.Web.UI.Controls.Common;

namespace Valnonex.Web.UI.Controls.Contexts
{
    /// <summary>
    /// The client scripts of the data contexts (ContextAggregator) the pages publish to.
    /// </summary>
    [ClientScriptFile("/SPS/_Scripts/Contexts.js")]
    public class ContextsScripts
    {
    }
}
