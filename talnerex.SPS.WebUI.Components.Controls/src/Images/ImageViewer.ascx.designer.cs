namespace talnerex.SPS.WebUI.Components.Controls.Images
{
    public partial class ImageViewer
    {
        protected global::System.Web.UI.WebControls.Image Image;
        protected global::talnerex.SPS.WebUI.Components.Controls.BoundControls.SPSImageSelector ImageSelector;
    }
}
