using System;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>Raised around saving the fragment a fragment dialog edits.</summary>
    public delegate void FragmentEventHandler(object sender, EventArgs e);
}
