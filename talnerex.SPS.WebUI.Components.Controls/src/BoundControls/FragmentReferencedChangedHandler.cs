using System;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// Handler for a tree lookup whose selected fragment changed; receives the new fragment ID.
    /// </summary>
    public delegate void FragmentReferencedChangedHandler(object sender, Guid fragmentReferencedID);
}
