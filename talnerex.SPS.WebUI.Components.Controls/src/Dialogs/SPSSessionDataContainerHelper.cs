/*
 * Returns the nearest ancestor implementing ISessionDataContainer, excluding the control itself,
 * or null if there is none.
 */
using System.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public class SPSSessionDataContainerHelper
    {
        public static ISessionDataContainer GetContainer(Control ctrl)
        {
            while (ctrl.Parent != null && !(ctrl.Parent is ISessionDataContainer))
                ctrl = ctrl.Parent;

            return ctrl.Parent as ISessionDataContainer;
        }
    }
}
