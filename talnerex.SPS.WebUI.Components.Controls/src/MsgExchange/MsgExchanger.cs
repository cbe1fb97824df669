/*
 * Lets pages exchange messages through client script. MsgIframe renders an iframe and emits two
 * per-instance scripts: a startup array oHandlers<ClientID> of [message, handler] pairs taken from
 * MessageHandlers, and a RegisterEvents<ClientID> function. Once the iframe reports readyState
 * 'complete', that function hands the array and the container id to the framed page's
 * RegisterEventHandler and RegisterContainerIdentifier. MsgSender renders nothing itself. It
 * registers MsgSender.js with a localized error string and, on postback, takes oEventHandlers from
 * the parent window.
 */
using System;
using System.Collections;
using System.Security.Permissions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components.Logic;
using System.Web;

namespace talnerex.SPS.WebUI.Components.Controls.MsgExchange
{
	[ParseChildren(true, "MessageHandlers"), AspNetHostingPermission(SecurityAction.Demand, Level=AspNetHostingPermissionLevel.Minimal)]
	public class MsgIframe: HtmlGenericControl
	{
		/// <summary>
		/// ParseChildren fills this list from child markup, and CreateChildControls reads each
		/// entry as a MsgHandler.
		/// </summary>
		private ArrayList	msgHandlers = new ArrayList();
		public ArrayList MessageHandlers
		{
			get{return msgHandlers;}
		}
		public string CssClass
		{
			set{this.Attributes["Class"]  = value;}
			get{return this.Attributes["Class"];}
		}
		public MsgIframe() : this(string.Empty)
		{				
		}

		public MsgIframe(string tag) : base("iframe")
		{
			// The iframe starts on this page until script navigates it elsewhere.
			this.Attributes["SRC"] = "/SPS/empty.htm";
			this.Attributes["allowtransparency"] = true.ToString();
		}

		protected override void OnLoad(EventArgs e)
		{
			string funcReg = "<Script language='javascript'>";
			funcReg += "function RegisterEvents" + this.ClientID + "(){";
			funcReg += "\tvar iframeReadyState = window.event.srcElement.readyState;";
			funcReg += "\tif(iframeReadyState == 'complete'){ ";
			
			funcReg += "\t\t\ttry{";
			// If the framed document lacks these functions, the catch below swallows the error.
			funcReg += "\t\t\t\twindow.document.frames[\"" + this.ClientID + "\"].RegisterEventHandler(oHandlers" + this.ClientID + ");";
			funcReg += "\t\t\t\twindow.document.frames[\"" + this.ClientID + "\"].RegisterContainerIdentifier(\"" + this.ClientID + "\");";
			funcReg += "\t\t\t}catch(e){/*alert(e.description+ ' (RegisterEventHandler())');*/}";

			funcReg += "\t}";			
			funcReg += "}";
			funcReg += "</Script>";
			
			// The key includes ClientID, so several iframes on one page each register their own
			// function.
			Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MsgIframe.RegisterEvents" + this.ClientID, funcReg);
			
			base.OnLoad (e);
		}

		protected override void CreateChildControls()
		{
			string initReg = "<Script language='javascript'>";
			bool	first	= true;
			// Create message handler array
			string handlerList = string.Format("var oHandlers{0} = [", this.ClientID);
			foreach(MsgHandler mh in msgHandlers)
			{
				if(!first) handlerList += ","; else first = false;
				// Message is quoted, but Handler is inserted raw and must be a script expression.
				// Two handlers ("Save", onSave) and ("Close", onClose) give [['Save',
				// onSave],['Close', onClose]].
				handlerList += "['" + mh.Message +"', " + mh.Handler + "]";
			}
			handlerList += "]";

			initReg += handlerList + ";";

			// The readystatechange hookup is added only when handlers exist.
			if (msgHandlers.Count > 0) 
				initReg += "window.document.all." + this.ClientID + ".onreadystatechange = RegisterEvents";
			initReg += this.ClientID;
			initReg += ";";
			initReg += "</Script>";

			Page.ClientScript.RegisterStartupScript(this.GetType(), "MsgIframe.BuildHandlerArray" + this.ClientID, initReg);
		}
	}

	public class MsgSender : PlaceHolder
	{
        private static readonly ResHelper _resource = GRM.GetHelper(typeof(MsgSender));

		protected override void OnInit(EventArgs e)
		{
            // The script variable _resMsgSenderError receives the localized "Error" text.
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/MsgExchange/MsgSender.js", false, new string[] { "_resMsgSenderError" }, new string[] { _resource.GetTypeString("Error") });
			base.OnInit(e);
		}
		protected override void OnLoad(EventArgs e)
		{
			if (Page.IsPostBack)
			{
				string initReg = "<Script language='jscript'>";
				initReg += " if (this.parent!=null && typeof(this.parent.oEventHandlers)!=null) oEventHandlers = this.parent.oEventHandlers;";
				initReg += "</Script>";
				Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MsgSender.OnPostBack", initReg);
			}
			base.OnLoad (e);
		}
		protected override void CreateChildControls()
		{

		}
		/// <summary>
		/// The empty Render means the placeholder emits no markup, not even for child controls.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
		}
	}
}
