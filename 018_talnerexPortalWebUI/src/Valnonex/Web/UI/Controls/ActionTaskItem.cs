using System.Web.UI.WebControls;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// One action of a dialog's task list: a link (text and icon) whose target is usually a client
    /// script; scripts find it by its ClientID. (Only the portal dialogs use it, so it stands here.)
    /// </summary>
    public class ActionTaskItem : HyperLink
    {
    }
}
