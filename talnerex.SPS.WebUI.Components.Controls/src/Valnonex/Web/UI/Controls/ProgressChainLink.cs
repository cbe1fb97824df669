namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// One step of a ProgressChain: its title and two text lines (already HTML-encoded by the
    /// caller), a description shown as tooltip, its image (ImageUrl, else the theme's ImageSkinID),
    /// whether it is the current step, and its sub-steps.
    /// </summary>
    public class ProgressChainLink
    {
        public string Title { get; set; }

        public string Text1 { get; set; }

        public string Text2 { get; set; }

        public string Description { get; set; }

        public bool IsActiveStep { get; set; }

        public string ImageSkinID { get; set; }

        public string ImageUrl { get; set; }

        public ProgressChainLink[] ChildItems { get; set; }
    }
}
