using System.Web.UI.WebControls;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// One action of a dialog's task list: a link (text and icon) whose target is usually a client
    /// script; scripts find it by its ClientID.
    /// </summary>
    public class ActionTaskItem : HyperLink
    {
    }
}
