using System;

namespace talnerex.Portal.UI.Controls
{
  /// <summary>
  /// TabStrip_Changed event handler definition
  /// </summary>
  public delegate void TabEventHandler(object sender, TabChangedEventArgs e);

  /// <summary>
  /// Event argumens to updated tab
  /// </summary>
  public class TabChangedEventArgs : EventArgs
  {
    /// <summary>
    /// The item of the tab just selected, taken from Items after SelectItem ran.
    /// </summary>
    public TabStripItem Item;

    public TabChangedEventArgs(TabStripItem item)
    {
      Item = item;
    }
  }
}
