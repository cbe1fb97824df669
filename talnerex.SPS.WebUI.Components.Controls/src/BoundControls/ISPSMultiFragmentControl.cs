namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// A bound control that works on one row of a multi-fragment class, the row at FragmentIndex.
    /// </summary>
    public interface ISPSMultiFragmentControl
    {
        int FragmentIndex { get; }
    }
}
