using System;
using System.ComponentModel;
using System.Web.UI.HtmlControls;

using talnerex.SPS.Config;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Error;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Components.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Error
{
	/// <summary>
	/// Detailed error page to be used when a catastrophic error happens.
	/// </summary>
	public class ErrorEngineFailed : BaseWebForm
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			ErrorBox ErrorBoxC = (ErrorBox)FindControl("ErrorBox1");

			ErrorBoxC.ErrorTitle = GetPageString("Text214");
			ErrorBoxC.ErrorSource = GetPageString("Text213");
			ErrorBoxC.ErrorMessage = GetPageString("Text212");
			ErrorBoxC.ExceptionThrown = (Exception)Application["SPSEngineException"];
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ID = "ErrorTitle";
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
