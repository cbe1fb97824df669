/*
 * Loads the wizard header image and icon from resources embedded in this assembly. Bitmap and Icon
 * look each file name up in the ResourceLocator type's namespace, creating a new object on each
 * call.
 */
using System.Drawing;

namespace talnerex.SPS.Utility.Wizards.Resources
{
    class ResourceLocator
    {
        private const string _headerImageFile = "WizardHeader.gif";
        private const string _wizardIconFile = "WizardIcon.ico";

        public static Image GetHeaderImage()
        {
            return GetImage(_headerImageFile);
        }

        public static Icon GetWizardIcon()
        {
            return GetIcon(_wizardIconFile);
        }

        public static Image GetImage(string imageKey)
        {
            return new Bitmap(typeof(ResourceLocator), imageKey);
        }

        public static Icon GetIcon(string iconKey)
        {
            return new Icon(typeof(ResourceLocator), iconKey);
        }
    }
}
