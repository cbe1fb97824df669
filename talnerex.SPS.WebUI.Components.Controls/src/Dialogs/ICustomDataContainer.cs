namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    /// <summary>
    /// A dialog that keeps the custom data of its controls by key (see SPSCustomDataContainerHelper).
    /// </summary>
    public interface ICustomDataContainer
    {
        ICustomData GetCustomData(string key);

        ICustomData SetCustomData(string key, ICustomData customData);
    }

    /// <summary>
    /// A dialog that keeps the custom data of its attachment controls by key, apart from ICustomDataContainer.
    /// </summary>
    public interface ICustomDataContainerAtt
    {
        ICustomData GetCustomDataAtt(string key);

        ICustomData SetCustomDataAtt(string key, ICustomData customData);
    }
}
