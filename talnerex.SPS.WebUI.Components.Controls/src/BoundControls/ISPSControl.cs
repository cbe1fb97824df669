namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// A control of a bound container that can be switched to read-only.
    /// </summary>
    public interface ISPSControl
    {
        bool ReadOnly { get; set; }
    }
}
