/*
 * Hosts the wizard pages. It turns on view state serialization, hides the feedback control when
 * the NoFeedback query value is true, and registers DataContextManager for the Ajax ReleaseContext
 * calls.
 */
using System;


using talnerex.SPS.Security;
using talnerex.SPS.WebUI.Components.Controls.Feedback;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.BizLayer.Services.Events;

namespace talnerex.SPS.WebUI.Components.Controls.Wizards
{
	public class WizardContainer : BaseWebForm
	{
		protected System.Web.UI.HtmlControls.HtmlHead TileHeader;

		protected HtmlFeedbackControl HtmlFeedbackControl;

		public WizardContainer()
		{
			this.UseViewStateSerialization = true;
		}

		protected override void OnLoad(EventArgs e)
		{
			HideFeedbackIfRequired();
			base.OnLoad(e);
			Ajax.Utility.RegisterTypeForAjax(typeof (Logic.DataContextManager));
		}

		private void HideFeedbackIfRequired()
		{
			if (!String.IsNullOrEmpty(Request.QueryString["NoFeedback"]))
			{
				bool hide;
				// Only "true", in any casing, hides the control. Values such as "1" fail TryParse
				// and leave it visible.
				if (bool.TryParse(Request.QueryString["NoFeedback"], out hide) && hide)
				{
					HtmlFeedbackControl.Visible = false;
				}
			}
		}


	}
}
