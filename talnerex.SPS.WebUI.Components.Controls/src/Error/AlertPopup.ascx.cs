using System;
using System.Data;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Error
{
	/// <summary>
	///		Summary description for AlertPopup.
	/// </summary>
	public class AlertPopup : Controls.BaseUserControl
	{
		protected System.Web.UI.HtmlControls.HtmlImage AlertIcon;
		protected System.Web.UI.HtmlControls.HtmlTableCell AlertHeader;
		protected System.Web.UI.HtmlControls.HtmlTableCell AlertMessage;
		protected System.Web.UI.HtmlControls.HtmlTableCell ButtonCell;
		protected System.Web.UI.HtmlControls.HtmlTextArea AlertDetails;
		protected Controls.Error.AlertPopupIcon icon;
	
		private bool _UseInsteadTableIFrame = true;
	
		#region Page properties

		
		public string Header
		{
			get
			{
				return AlertHeader.InnerText;
			}
			set
			{
				AlertHeader.InnerText = value;
			}
		}

		public string Message
		{
			get
			{
				return AlertMessage.InnerHtml;
			}
			set
			{
				AlertMessage.InnerHtml = value;
			}
		}

		public string Details
		{
			get
			{
				return AlertDetails.InnerHtml;
			}
			set
			{
				AlertDetails.InnerHtml = value;
			}
		}


		public Controls.Error.AlertPopupIcon Icon
		{
			get
			{
				return icon;
			}
			set
			{
				icon = value;
				switch (icon)
				{
					case AlertPopupIcon.Alert:
						AlertIcon.Src = "/SPS/Images/icons/48x48/sign_warning.png";
						break;
					case AlertPopupIcon.Error:
               AlertIcon.Src = "/SPS/Images/icons/48x48/error.png"; ;
						break;
					case AlertPopupIcon.Information:
						AlertIcon.Src = "/SPS/Images/icons/48x48/information.png";
						break;
					case AlertPopupIcon.Question:
						AlertIcon.Src = "/SPS/Images/icons/48x48/question.png";
						break;
					case AlertPopupIcon.Stop:
						AlertIcon.Src = "/SPS/Images/icons/48x48/sign_stop.png";
						break;
					case AlertPopupIcon.Custom:
						break;
					default:
						throw new Exception(GRM.GetString("ErrorMessage5"));
				}
			}
		}

		//
		// Different from Icon, this property waits for 
		// a full path as well to the icon (typically .GIF) to be used. This icon
		// should conform to a 48x48 icon size. 
		//
		public string IconPath
		{
			get
			{
				return AlertIcon.Src;
			}
			set
			{
				Icon = AlertPopupIcon.Custom;
				AlertIcon.Src = value;
			}
		}

		public bool UseInsteadTableIFrame
		{
			get
			{
				return _UseInsteadTableIFrame;
			}
			set
			{
				_UseInsteadTableIFrame = value;
			}
		}


		#endregion


		#region Event handling
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			//
			// Nothing to do
			//
		}

		/// <summary>
		/// Register the control's client script (javascript) and
		/// html needed to prevent access to the parent page when the AlertPopup
		/// dialog is shown.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
		
			if (UseInsteadTableIFrame)
			{

				this.RegisterScriptFile("/SPS/Controls/Error/AlertPopup.js", false);

			}

			base.OnPreRender (e);
		}


		#endregion


		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
