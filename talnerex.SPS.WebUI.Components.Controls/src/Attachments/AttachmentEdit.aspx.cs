/*
 * Code-behind for a page that edits an attachment's description; at pre-render it registers
 * AttachmentEdit.js and hands it the description input's client ID plus two localized error
 * strings, a title and a message.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.Contracts;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Attachments
{
	/// <summary>
	/// Page for editing the description of an attachment.
	/// </summary>
	public class AttachmentEdit : BaseWebForm
	{
		protected HtmlForm Form1;
		/// <summary>
		/// Its ClientID is passed to the script as attachmentDescriptionCtrl.
		/// </summary>
		protected HtmlInputText AttachmentDescription;
		protected Button OKBtn;
		protected Button CancelBtn;

		//ResourceHelper instance
		private static readonly ResHelper _res = GRM.GetHelper(typeof(AttachmentEdit));		//End ResourceHelper

		/// <summary>
		/// The two string arrays pair by position, so each script variable name must stay at the
		/// same index as its value.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// register script file and start script
			ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/Attachments/AttachmentEdit.js", false,
				new string[] { "attachmentDescriptionCtrl", "attachDescriptionCharLengthErrorTitle", "attachDescriptionCharLengthErrorMessage" },
				new string[] { AttachmentDescription.ClientID, _res.GetTypeString("FailedToEdit"), _res.GetTypeString("FailedToEditDescriptionLength1024") });
			base.OnPreRender (e);
		}

		protected void Page_Load(object sender, EventArgs e)
		{
		}
	}
}
