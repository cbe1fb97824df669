namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// A control bound to one attribute (SpsClass.SpsAttribute) of the data object of its container.
    /// </summary>
    public interface ISPSAttributeControl
    {
        string SpsType { get; }

        string SpsClass { get; }

        string SpsAttribute { get; }

        /// <summary>The object the attribute is read from (null before the container binds it).</summary>
        talnerex.SPS.DataLayer.SPSObject DataObject { get; }
    }
}
