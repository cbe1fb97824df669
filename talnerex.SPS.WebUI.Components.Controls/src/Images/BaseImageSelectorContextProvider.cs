/*
 * Default image selector context provider: it produces an empty context, maps every context to the
 * Common folder under RootPath, and does not allow folder changes; subclasses may override the
 * virtual members.
 */
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

namespace talnerex.SPS.WebUI.Components.Controls.Images
{
	public class BaseImageSelectorContextProvider : IImageSelectorContextProvider
	{
		public const string RootPath = "/SPS/Images/Uploads/";
		protected virtual string GetRelativeImagePath(string context)
		{
			return "Common";
		}

		public virtual string GenerateContext(ImageSelector imageSelector)
		{
			return string.Empty;
		}

		public string GetImagePath(string context)
		{
			// Example: with the default override the result is /SPS/Images/Uploads/Common for any
			// context.
			return RootPath + GetRelativeImagePath(context);
		}


		public virtual bool AllowedToChangeFolders => false;
	}
}
