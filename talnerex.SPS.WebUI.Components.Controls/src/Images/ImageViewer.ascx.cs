/*
 * User control that pairs a bound image selector with an image preview. The Sps* and
 * ContextProviderType properties pass straight through to the selector, and RefreshControl sets
 * the preview URL both before rendering and whenever the data object changes.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.SPS.WebUI.Components.Controls.Images
{
    public partial class ImageViewer : PropertyDialogUserControlEx
	{
		public string SpsType
		{
			get{ return ImageSelector.SpsType; }
			set{ ImageSelector.SpsType = value; }
		}

		public string SpsClass
		{
			get { return ImageSelector.SpsClass; }
			set { ImageSelector.SpsClass = value; }
		}

		public string SpsAttribute
		{
			get { return ImageSelector.SpsAttribute; }
			set { ImageSelector.SpsAttribute = value; }
		}

        [Obsolete("Property RootPath is obsolete and is not used anymore", false)]
		public string RootPath { get; set; }

		public string ContextProviderType
		{
			get { return ImageSelector.ContextProviderType; }
			set { ImageSelector.ContextProviderType = value; }
		}

		protected override void OnPreRender(EventArgs e)
		{
			RefreshControl();
			base.OnPreRender(e);
		}

		protected override SPSObject OnDataObjectChanged(SPSObject spsObject)
		{
			RefreshControl();
			return base.OnDataObjectChanged(spsObject);
		}

		private void RefreshControl()
		{
			// A path stored on the data object wins while the selector reports no selection; a
			// selection comes next; otherwise the Empty.png placeholder is used. Example: with
			// ApplicationPath /app, a stored photo.png gives /app/Images/photo.png, while
			// /app/Images/photo.png is used as is.
			var path = ConvertHelper.ParseString(DataObject[SpsClass][SpsAttribute],string.Empty);
			if (!string.IsNullOrEmpty(path) && string.IsNullOrEmpty(ImageSelector.SelectedImage))
			{
				Image.ImageUrl = path.StartsWith(Request.ApplicationPath) ? path : Request.ApplicationPath + "/Images/" + path;
			}
			else
				if (!string.IsNullOrEmpty(ImageSelector.SelectedImage))
				{
					Image.ImageUrl = Request.ApplicationPath + "/Images/" + ImageSelector.SelectedImage;
				}
				else
				{
					Image.ImageUrl = Request.ApplicationPath + "/Images/Uploads/Empty.png";
				}
		}
    }
}
