using System;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// A button of a PagedDataList item was clicked: its name and the argument it posted.
    /// </summary>
    public class ButtonClickEventArgs : EventArgs
    {
        public string ButtonName { get; set; }

        public string Argument { get; set; }
    }
}
