/*
 * Displays an error's title, source, message and details; ErrorPage and ErrorEngineFailed set
 * these properties in their Page_Load. In OnPreRender, null properties get default resource keys,
 * and values that start with a known key prefix are resolved through GRM. Exception details are
 * then appended as HTML, the results are written into the table cells and text area and traced,
 * and a script block is registered.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.ApplicationController;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Error
{
	/// <summary>
	///		Summary description for ErrorBox.
	/// </summary>
	public class ErrorBox : Controls.BaseUserControl
	{
		public System.Web.UI.HtmlControls.HtmlTableCell Title;
		public System.Web.UI.HtmlControls.HtmlTableCell Source;
		public System.Web.UI.HtmlControls.HtmlTableCell Message;

		public System.Web.UI.HtmlControls.HtmlTableCell AlertDetailsButtonCell;
		public System.Web.UI.HtmlControls.HtmlTableCell AlertDetailsCell;
		public System.Web.UI.HtmlControls.HtmlTextArea AlertDetails;

		private string _ErrorTitle;
		private string _ErrorSource;
		private string _ErrorMessage;
		private string _ErrorException;
		private Exception _ExceptionThrown;

		#region " Page properties "
		public string ErrorTitle
		{
			get
			{
				return _ErrorTitle;
			}
			set
			{
				_ErrorTitle = value;
			}
		}

		public string ErrorSource
		{
			get
			{
				return _ErrorSource;
			}
			set
			{
				_ErrorSource = value;
			}
		}

		public string ErrorMessage
		{
			get
			{
				return _ErrorMessage;
			}
			set
			{
				_ErrorMessage = value;
			}
		}

		public string ErrorException
		{
			get
			{
				return _ErrorException;
			}
			set
			{
				_ErrorException = value;
			}
		}

		public Exception ExceptionThrown
		{
			get
			{
				return _ExceptionThrown;
			}
			set
			{
				_ExceptionThrown = value;
			}
		}

		#endregion

		public ErrorBox()
		{
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Fills the details text area from the page's string resources; OnPreRender later
			// overwrites this value with ErrorException.
			AlertDetails.Value = GetPageString("AlertDetailsCell.AlertDetails");
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Check default errors

			if (((object)ErrorTitle == null))
				ErrorTitle = "Error.Title.Error";
			if (((object)ErrorSource == null))
				ErrorSource = "Error.Source.UI";
			if (((object)ErrorMessage == null))
				ErrorMessage = "Error.Message.Unknown";
			// ErrorException defaults to empty text rather than a key, so without an exception the
			// details box stays empty.
			if (((object)ErrorException == null))
				ErrorException = "";
			// Only values starting with a resource-key prefix are looked up; other text, such as
			// text already resolved by the hosting page, is shown as given. The title, source and
			// message defaults all carry their prefix, so a property left null shows the localized
			// default.
			if(ErrorTitle.StartsWith("Error.Title"))
				ErrorTitle = GRM.GetString(ErrorTitle);
			if(ErrorSource.StartsWith("Error.Source"))
				ErrorSource = GRM.GetString(ErrorSource);
			if(ErrorMessage.StartsWith("Error.Message"))
				ErrorMessage = GRM.GetString(ErrorMessage);
			if(ErrorException.StartsWith("Error.Exception"))
				ErrorException = GRM.GetString(ErrorException);
			if (ExceptionThrown != null)
			{
				// Text already present is wrapped in its own paragraph before the exception's
				// source, type, message and stack trace are appended.
				if (ErrorException.Length > 0)
					ErrorException = "<p>" + ErrorException + "</p>";
				try
				{
					ErrorException = ErrorException + "<p>" + ExceptionThrown.Source + "<br>" + ExceptionThrown.GetType().ToString() + "<br>" + ExceptionThrown.Message + "<br>" + ExceptionThrown.StackTrace + "</p>";
					if(ExceptionThrown.InnerException != null)
					{
						// The inner exception is appended as its full ToString text, outside any
						// paragraph.
						ErrorException += ExceptionThrown.InnerException.ToString();
					}	
				}
				catch
				{
					// If the concatenation fails, nothing from it was assigned, so only the
					// earlier text is kept. If only the inner-exception step fails, the detailed
					// text stays and the full ToString is appended after it.
					ErrorException = ErrorException + "<p>" + ExceptionThrown.ToString() + "</p>";
				}
			}	
			
			// These are assigned as InnerHtml, so markup in the title, source and message is
			// rendered.
			Title.InnerHtml = ErrorTitle;
			Source.InnerHtml = ErrorSource;
			Message.InnerHtml = ErrorMessage;
			AlertDetails.Value = ErrorException;		
			// Traces the final, localized values under the USEREXCEPTION category, so the trace
			// matches what the user sees.
			System.Diagnostics.Trace.WriteLine(
				$"Title = {ErrorTitle}, Source = {ErrorSource}, Message = {ErrorMessage}, AlertDetails = {ErrorException}.",
				"USEREXCEPTION"
			);

			// The block is registered once per page under the EnableSelectContent key and sets
			// onselectstart's return value to true, so the text in the box can be selected.
			this.Page.ClientScript.RegisterClientScriptBlock(
				this.GetType(),
				"EnableSelectContent",
				"<SCRIPT FOR=document EVENT=onselectstart> event.returnValue = true;  </SCRIPT>");
		}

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
