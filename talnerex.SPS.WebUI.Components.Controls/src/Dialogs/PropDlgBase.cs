/*
 * Base page for property dialogs that turns user actions into a pending control event and
 * dispatches that event to overridable handlers. OnLoad captures the task data-context ID and a
 * first-load Refresh request. A postback argument prefixed with ContentPageEvent_ sets the event
 * through DialogsActionRequested. OnLoadComplete then dispatches the event, gating OK and Apply on
 * ConfirmSaveChanges, publishes the resulting state to client script as g_FiredObjectEvent, and
 * registers scripts and an optional local stylesheet. OK, Cancel and Apply report to or release
 * the TaskManager context.
 */
using System;
using System.Web.UI.HtmlControls;
using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
	public class PropDlgBase : BaseWebForm, System.Web.UI.IPostBackEventHandler
	{
		public ControlEventInfo PendingControlEvent;
		/// <summary>
		/// Not kept in ViewState, so it is Normal at the start of each request unless a handler
		/// changes it.
		/// </summary>
		private DlgState state;
		private string _confirmationMessage = "";

		/// <summary>
		/// Write-once per page: the setter stores a value only when none is saved, so the context
		/// ID from the first request persists across postbacks.
		/// </summary>
		private Guid _contextID
		{
			get
			{
				if (ViewState["_contextID"] != null) return (Guid) ViewState["_contextID"];
				return Guid.Empty;
			}
			set
			{
				if (ViewState["_contextID"] == null) ViewState["_contextID"] = value;
			}
		}

		public DlgState State { get { return state; } }
		public string ConfirmationMessage
		{
			get { return _confirmationMessage; }
			set { _confirmationMessage = value; }
		}

		public bool ShowConfirmation
		{
			get { return (bool?)ViewState["ShowConfirmation"] ?? false; }
			set { ViewState["ShowConfirmation"] = value; }
		}

		protected bool ActionConfirmed
		{
			// Reads the hidden field posted back by the confirmation script; a missing field
			// counts as false.
			get { return System.Convert.ToBoolean(Request.Form[ClientID + "_ProcessConfirmation"] ?? "false"); }
		}

		public PropDlgBase()
		{
			state = DlgState.Normal;
			PendingControlEvent = new ControlEventInfo(ControlInitiator.Undefined, ControlEvent.None);
		}

		#region Events
		protected override void OnLoad(System.EventArgs e)
		{
			//--- get context ID from actual request
			if (Request[TaskManager.DataContextField] != null)
				_contextID = new Guid(Request[TaskManager.DataContextField]);

			//===============================================================
			// Initialize event variable only on first load of the page.
			// Do not corrupt it during postbacks.
			//===============================================================
			if (!IsPostBack && !String.IsNullOrEmpty(Request["Refresh"]))
			{
				// Refresh from the query string applies only on first load, so a postback's own
				// event is not overwritten.
				PendingControlEvent.ReInit(ControlInitiator.User, ControlEvent.RefreshFired);
			}

			base.OnLoad (e);
		}

		protected void DialogsActionRequested(string contentPageEvent)
		{
			if (!string.IsNullOrEmpty(contentPageEvent))
			{
				// Unknown names leave the pending event unchanged.
				switch (contentPageEvent)
				{
					case "New":
						PendingControlEvent.ReInit(ControlInitiator.User, ControlEvent.NewFired);
						break;
					case "OK":
						PendingControlEvent.ReInit(ControlInitiator.User, ControlEvent.OkFired);
						break;
					case "Cancel":
						PendingControlEvent.ReInit(ControlInitiator.User, ControlEvent.CancelFired);
						break;
					case "Apply":
						PendingControlEvent.ReInit(ControlInitiator.User, ControlEvent.ApplyFired);
						break;
					case "Refresh":
						PendingControlEvent.ReInit(ControlInitiator.User, ControlEvent.RefreshFired);
						break;
					case "Delete":
						PendingControlEvent.ReInit(ControlInitiator.User, ControlEvent.DeleteFired);
						break;
					case "Revert":
						PendingControlEvent.ReInit(ControlInitiator.User, ControlEvent.RevertFired);
						break;
					case "Print":
						PendingControlEvent.ReInit(ControlInitiator.User, ControlEvent.PrintFired);
						break;
					default:
						break;
				}

				// Expects pipe-separated parts, with the object ID second and the key third, as in
				// "SaveObjectToUserProfile|<guid>|key". An unparseable ID becomes Guid.Empty.
				if (contentPageEvent.Contains("SaveObjectToUserProfile"))
				{
					string[] splittedObject = contentPageEvent.Split('|');
					Guid mainDataObjectId = ConvertHelper.ParseGuid(splittedObject[1], Guid.Empty);
					OnSaveObjectToUserProfile(mainDataObjectId, splittedObject[2]);
				}
			}
		}
		#endregion
		
		#region Actions

		protected virtual bool OnSaveObjectToUserProfile(Guid mainDataObjectId, string key)
		{
			state = DlgState.SavingObjectToUserProfile;
			return true;
		}

		protected virtual bool OnOK()
		{
			state = DlgState.ClosingOK;
			RegisterWindowClose(true);

			//--- respond to the initiator that context is closed
			if (_contextID != Guid.Empty) 
			{
				// OK reports success and then releases the context; Cancel only releases it; Apply
				// only reports, so its context stays alive.
				TaskManager.Instance.ReportActionResult(_contextID, TaskExecutionResult.ActionSuccessful);
				TaskManager.Instance.ReleaseContext(_contextID);
			}
			return true;
		}

		protected virtual bool OnCancel() 
		{
			state = DlgState.ClosingCancel;
			RegisterWindowClose(true);

			//--- respond to the initiator that context is closed
			if (_contextID != Guid.Empty) 
				TaskManager.Instance.ReleaseContext(_contextID);
			
			return true;
		}

		protected virtual bool OnApply() 
		{
			state = DlgState.Applying;

			//--- respond to the initiator that context is executed (but our context is alive)
			if (_contextID != Guid.Empty) 
				TaskManager.Instance.ReportActionResult(_contextID, TaskExecutionResult.ActionSuccessful);
			
			return true;
		}

		protected virtual bool OnNew() 
		{
			state = DlgState.Creating;
			return true;
		}

		protected virtual bool OnRefresh() 
		{
			state = DlgState.Refreshing;
			return true;
		}

		protected virtual bool OnDelete() 
		{
			state = DlgState.Deleting;
			return true;
		}
		protected virtual bool OnRevert() 
		{
			state = DlgState.Reverting;
			return true;
		}

		protected virtual bool OnPrint() 
		{
			// Prints the top-level window through a startup script.
			this.Page.ClientScript.RegisterStartupScript(this.GetType(), "DlgPrint", "<script>top.window.print(); </script>"); 
			
			state = DlgState.Printing;
			return true;
		}
		#endregion

		#region HOOKS
		protected override void OnLoadComplete(EventArgs e) 
		{
			base.OnLoadComplete(e);

			// SavingObjectToUserProfile is not handled here; its state is set directly while the
			// postback is processed.
			switch (PendingControlEvent.FireEvent)
			{
				case ControlEvent.OkFired:
					if (ConfirmSaveChanges(this)) OnOK();
					break;
				case ControlEvent.CancelFired:
					OnCancel();
					break;
				case ControlEvent.ApplyFired:
					if (ConfirmSaveChanges(this)) OnApply();
					break;
				case ControlEvent.RefreshFired:
					OnRefresh();
					break;
				case ControlEvent.DeleteFired:
					OnDelete();
					break;
				case ControlEvent.PrintFired:
					OnPrint();
					break;
				case ControlEvent.NewFired:
					OnNew();
					break;
				case ControlEvent.RevertFired:
					OnRevert();
					break;
			}
			// Emits the state enum name as a script string, for example var g_FiredObjectEvent =
			// 'ClosingOK';.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "g_FiredObjectEvent", 
				string.Format("var g_FiredObjectEvent = '{0}';", state), true);

			// Re-registers the hidden field so the confirmation answer makes the round trip on the
			// next postback.
			if (ShowConfirmation) ClientScript.RegisterHiddenField(ClientID + "_ProcessConfirmation", ActionConfirmed.ToString());
			
			RegisterScriptFile("/SPS/Controls/Dialogs/DlgBase.js", false);
			RegisterCustomStylesheet();
			RegisterScripts();
		}

		public virtual void RaisePostBackEvent(string eventArgument)
		{
			//--- used when PostBackEventRaiser is added to the dialog
			if (eventArgument.StartsWith("ContentPageEvent_"))
			{
				DialogsActionRequested(eventArgument.Replace("ContentPageEvent_", ""));
			}
		}

		protected virtual bool ConfirmSaveChanges(object sender)
		{
			// Without confirmation enabled, the result is always true. When confirmation is
			// enabled but not yet given, the script asks the user; on yes it sets the hidden field
			// to true and re-posts, otherwise it sets the field to false. Once confirmed,
			// confirmation is switched off.
			bool result = ShowConfirmation ? ActionConfirmed : true;
			if (!result)
			{
				string script = @"
					var confirmElement = document.all['{1}'];
					if (confirm('{0}')) 
					{{ confirmElement.value = 'true'; {2}; }} 
					else 
					{{ confirmElement.value = 'false'; }}";
				// Single quotes are replaced with double quotes so the message cannot end the
				// script string literal. The re-post reuses the posted event argument, so the same
				// action repeats after confirmation.
				script = string.Format(script, ConfirmationMessage.Replace("'", "\""), ClientID + "_ProcessConfirmation",
					ClientScript.GetPostBackEventReference((System.Web.UI.Control)sender, Request.Form[postEventArgumentID]));
				Page.ClientScript.RegisterStartupScript(GetType(), "ProcessConfirmation", script, true);
			}
			else if (ShowConfirmation) ShowConfirmation = false;
			return result;
		}

		#endregion

		/// <summary>
		/// Hook for subclasses, called last in OnLoadComplete.
		/// </summary>
		protected virtual void RegisterScripts()
		{

		}

        private void RegisterCustomStylesheet()
        {
            string csscontentpath = Request.QueryString["CustomCss"];
         
            // Only relative local URLs from the CustomCss query value are linked, and only when
            // the page has a form.
            if (!string.IsNullOrEmpty(csscontentpath) && IsLocalUrl(csscontentpath))
            {
                HtmlLink link = new HtmlLink();
                link.Href = csscontentpath;
                link.Attributes.Add("rel", "stylesheet");
                link.Attributes.Add("type", "text/css");
                if (this.Page.Form != null)
                {
                    this.Page.Form.Controls.Add(link);
                }
            }
        }

        private static bool IsLocalUrl(string url)
        {
            if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"))
                return false;
            return Uri.IsWellFormedUriString(url, UriKind.Relative);
        }
	}
}
