/*
 * Icon provider: the selector's ImageSize is the context, and it is appended to the icons folder,
 * so an ImageSize of 16x16 gives /SPS/Images/Icons/16x16.
 */
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

namespace talnerex.SPS.WebUI.Components.Controls.Images
{
    public class IconSelectorContextProvider : IImageSelectorContextProvider
    {
        public string GenerateContext(ImageSelector imageSelector)
        {
            return imageSelector.ImageSize;
        }

        public string GetImagePath(string context)
        {
            return "/SPS/Images/Icons/" + context;
        }

		public bool AllowedToChangeFolders => true;
    }	
}
