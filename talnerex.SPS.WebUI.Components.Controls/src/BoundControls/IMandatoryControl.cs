namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// A control whose value can be required.
    /// </summary>
    public interface IMandatoryControl
    {
        bool IsMandatory { get; set; }
    }
}
