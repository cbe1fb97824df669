namespace talnerex.SPS.WebUI.Components.Controls.Images
{
    /// <summary>
    /// Tells an image selector where its images are: the context (folder) of a selector and the path of a context.
    /// </summary>
    public interface IImageSelectorContextProvider
    {
        string GenerateContext(ImageSelector imageSelector);

        string GetImagePath(string context);

        bool AllowedToChangeFolders { get; }
    }
}
