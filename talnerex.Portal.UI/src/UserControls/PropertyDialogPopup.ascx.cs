using System;
using System.Threading;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Ajax;

using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.CustomForm;
using talnerex.Portal.UI.Utility;
using talnerex.Portal.UI.SecurePages;

namespace talnerex.Portal.UI.UserControls
{
	/// <summary>
	/// Summary description for PropertyDialogPopup
	/// </summary>
	public class PropertyDialogPopup : BaseUserControl
	{
		protected talnerex.Portal.UI.Controls.Popup PropertyDialogControlPopup;
		protected HtmlTableCell customFormDescription;
		protected HtmlTable customForm;

		#region private variables
		private int _popupDialogHeight = 600;
		private int _popupDialogWidth = 800;
		#endregion

		/// <summary>
		/// Returns user control main html table
		/// </summary>
		public override HtmlTable MainTableControl
		{
			get { return this.customForm; }
		}

		/// <summary>
		/// Gets the ID of the Popup.
		/// </summary>
		public string PopupID
		{
			get
			{
				return this.PropertyDialogControlPopup.ID;
			}
		}

		/// <summary>
		/// gets or sets the height of the popup dialog
		/// </summary>
		public int PopupDialogHeight
		{
			get 
			{ 
				return _popupDialogHeight; 
			}
			set 
			{ 
				_popupDialogHeight = value; 
			}
		}

		/// <summary>
		/// gets or sets the width of the popup dialog
		/// </summary>
		public int PopupDialogWidth
		{
			get 
			{ 
				return _popupDialogWidth; 
			}
			set 
			{ 
				_popupDialogWidth = value; 
			}
		}

		/// <summary>
		/// OnLoad
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			Ajax.Utility.RegisterTypeForAjax(typeof(AjaxPropertyDialog), this.Page);
			base.OnLoad(e);
			InitControls();
		}

		/// <summary>
		/// initializes the control 
		/// </summary>
		private void InitControls()
		{
			if (!IsPostBack)
			{
				this.InitCustomForm();
			}

			this.PropertyDialogControlPopup.Height = Unit.Pixel(this.PopupDialogHeight);
			this.PropertyDialogControlPopup.Width = Unit.Pixel(this.PopupDialogWidth);
		}
		
		/// <summary>
		/// Setup scripts
		/// </summary>
		protected override void RegisterScripts()
		{
			PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/Pages/CustomForm/PropertyDialog.js"));
            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/UserControls/PropertyDialogPopup.js"));

			string createPopupFunc = String.Format(@"var customFormFrameID = 'customFormFrame';
						var customFormDescriptionControlID = 'customFormDescription';
						var customFormPopupControlID = '{0}';
						{1} = PropertyDialogPopup = new talnerex.PropertyDialogPopup(customFormPopupControlID, {1}.Buttons);
						var progressFormUrl = '{2}';var PropertyDialogDetailsPopup = {1}; var currentCultureName = '{3}'; var currentLanguageName = '{4}';",
				this.PropertyDialogControlPopup.ClientID, this.PopupID, this.ResolveUrl("~/Portal/Pages/CustomForm/SPSProgressForm.html"), Thread.CurrentThread.CurrentCulture.Name, Thread.CurrentThread.CurrentUICulture.Name);

            PageHelper.RegisterStartupJS(this.Page, "FillPropertyDialogPopupVariables", createPopupFunc);

			base.RegisterScripts();
		}

		/// <summary>
		/// initializes the custom form
		/// </summary>
		protected void InitCustomForm()
		{
			PopupButton closeButton = new PopupButton();
			closeButton.TextResourceID = "Button.Close";
			closeButton.Tag = "close";

			this.PropertyDialogControlPopup.Buttons.Add(closeButton);
		}
	}
}
