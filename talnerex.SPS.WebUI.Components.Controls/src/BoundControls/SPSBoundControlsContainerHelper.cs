/*
 * Finds the nearest ancestor of a control that implements ISPSBoundControlsContainer, optionally
 * requiring its Key to equal a given string. It walks Parent links upward and returns null if it
 * reaches the top of the tree without a match.
 */
using System.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
  public class SPSBoundControlsContainerHelper
  {
    public static ISPSBoundControlsContainer GetContainer(Control ctrl)
    {
      while (ctrl.Parent != null && !(ctrl.Parent is ISPSBoundControlsContainer))
      {
        ctrl = ctrl.Parent;
      }

      return (ISPSBoundControlsContainer)ctrl.Parent;
    }
    public static ISPSBoundControlsContainer GetContainer(Control ctrl, string key)
    {
      while (ctrl.Parent != null && (!(ctrl.Parent is ISPSBoundControlsContainer) || ((ISPSBoundControlsContainer)ctrl.Parent).Key != key))
      {
        ctrl = ctrl.Parent;
      }

      return (ISPSBoundControlsContainer)ctrl.Parent;
    }
  }
}
