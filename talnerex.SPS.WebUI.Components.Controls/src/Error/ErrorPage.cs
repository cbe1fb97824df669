using System;
using System.ComponentModel;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using talnerex.SPS.ApplicationController;
using talnerex.SPS.Config;
using talnerex.SPS.WebUI.Components.Forms;
using log4net;
using System.Data.SqlClient;
using talnerex.SPS.WebUI.Components.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.Error
{
	/// <summary>
	/// Summary description for Error.
	/// </summary>
	public class ErrorPage : BaseWebForm
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			ErrorBox ErrorBoxControl = (ErrorBox)FindControl("ErrorBox1");
			ErrorBoxControl.ErrorTitle = (string)Context.Items["SPSUI.ErrorTitle"];
			ErrorBoxControl.ErrorSource = (string)Context.Items["SPSUI.ErrorSource"];
			ErrorBoxControl.ErrorMessage = (string)Context.Items["SPSUI.ErrorMessage"];
			ErrorBoxControl.ErrorException = (string)Context.Items["SPSUI.ErrorException"];
			ErrorBoxControl.ExceptionThrown = (Exception)Context.Items["SPSUI.ExceptionThrown"];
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
