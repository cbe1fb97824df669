namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>How a link control shows the objects to choose from.</summary>
    public enum FilterMode
    {
        Grid,
        List
    }

    public enum TreeViewDisplayMode
    {
        Standard,
        Broadcrump
    }

    public enum TextBoxAlign
    {
        Left,
        Right
    }

    public enum ObjectDialogTarget
    {
        Popup
    }

    /// <summary>Where an image attribute keeps its picture.</summary>
    public enum SpsImageStorageMethod
    {
        Database,
        Url
    }

    public enum RelatedDefaultValuesMode
    {
        OnChange
    }

    public enum CurrencySymbolType
    {
        None,
        Code,
        Symbol,
        Image
    }

    public enum CurrencySymbolPositionType
    {
        Before,
        After
    }

    public enum SpsMultiFragmentGridRelationEditMode
    {
        SameClass
    }
}
