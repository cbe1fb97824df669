using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.ComponentModel;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.WebUI.Resources;
namespace talnerex.Portal.UI.Controls
{
	/// <summary>
	/// Modal dialog panel rendered hidden, wrapped in an outer table with an optional drop shadow,
	/// with a button row built from Buttons and a client script object named after ID.
	/// </summary>
	public class Popup : Panel
	{
		public Popup()
		{
			_dropShadow = true;
		}

		/// <summary>
		/// Element id for the message area handed to the client object, e.g. ID "confirm" gives
		/// "confirm_messageContainer".
		/// </summary>
		protected string MessageContainerID { get { return string.Format("{0}_{1}", ID, "messageContainer"); } }

		/// <summary>
		/// Returning Page makes the page the naming container of child controls, so their client
		/// ids are not prefixed with this control's id. The page is taken from the parent, since
		/// Mono's Control.Page asks NamingContainer first and would never return.
		/// </summary>
		public override Control NamingContainer {
			get { return Parent != null ? Parent.Page : null; }
		}

		/// <summary>
		/// Defaults to true in the constructor; it is kept in a field, not view state, so a value
		/// set in code is not carried across postbacks.
		/// </summary>
		public bool DropShadow
		{
			get { return _dropShadow; }
			set { _dropShadow = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[NotifyParentProperty(true)]
		public PopupButtonCollection Buttons
		{
			// Created lazily; if view state tracking has already begun, the new collection starts
			// tracking too, so later edits are saved.
			get
			{
				if(_popupButtons == null)
				{
					_popupButtons = new PopupButtonCollection();
					if(IsTrackingViewState)
					{
						_popupButtons.TrackViewState();
					}
				}
				return _popupButtons;
			}
		}

		[NotifyParentProperty(true)]
		public PopupEvents PopupEvents
		{
			// The first read stores a fresh empty instance in view state, so a caller can set
			// OnClientShow or OnClientHide on the returned object directly.
			get
			{
				object poupEvents = ViewState["PopupEvents"];
				PopupEvents result;
				if (poupEvents == null)
				{
					result = new PopupEvents();
					ViewState["PopupEvents"] = result;
				}
				else
				{
					result = poupEvents as PopupEvents;
				}
				return result;
			}
			set
			{
				ViewState["PopupEvents"] = value;
			}
		}

		/// <summary>
		/// The getter always appends "popupPanel"; the stored value never contains it, so repeated
		/// reads do not add it twice.
		/// </summary>
		public override string CssClass
		{
			get { return base.CssClass + " popupPanel"; }
		}

		#region ViewSate
		/// <summary>
		/// When overridden in a derived class, saves the current view state of the object.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Object"/> that represents the control's current view state.
		/// </returns>
		protected override object SaveViewState()
		{
			// State is a Pair of base panel state and button state; LoadViewState must unpack the
			// same order.
			object baseState = base.SaveViewState();
			object buttonsState = Buttons.SaveViewState();

			return new Pair(baseState, buttonsState);
		}

		/// <summary>
		/// When overridden in a derived class, restores view-state information from a previous request that was saved with the <see cref="M:System.Web.UI.Control.SaveViewState"/> method.
		/// </summary>
		/// <param name="savedState">An <see cref="T:System.Object"/> that represents the control state to be restored.</param>
		protected override void LoadViewState(object savedState)
		{
			// Null saved state leaves both the base state and the buttons untouched.
			if(savedState != null)
			{
				Pair state = (Pair) savedState;
				base.LoadViewState(state.First);
				Buttons.LoadViewState(state.Second);
			}
		}

		#endregion

		#region Render Block
		/// <summary>
		/// Sends server control content to a provided <see cref="T:System.Web.UI.HtmlTextWriter"/> object, which writes the content to be rendered on the client.
		/// </summary>
		/// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the server control content.</param>
		protected override void Render(HtmlTextWriter writer)
		{
            // empty image that used for show div with drop shadows
            string emptyImg = "<img width=\"1\" height=\"1\" src=\"/SPS/Portal/Images/Empty.gif\"/>";

			// The outer table carries the control's client id and starts with display none, so the
			// client script must show it.
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString());
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, Height.ToString());
			writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);

			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			writer.RenderBeginTag(HtmlTextWriterTag.Table);

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);

			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "100%");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);

			// This id attribute is consumed by the next tag written, which is the panel's own
			// begin tag inside base.Render.
			writer.AddAttribute(HtmlTextWriterAttribute.Id, string.Format("{0}_innerSpan", ClientID));
			// Renders the panel through the overridden RenderBeginTag and RenderEndTag, which add
			// the content table and the button row.
			base.Render(writer);

			writer.RenderEndTag();

			// The shadow is a right column spanning two rows plus a bottom row; the tags opened
			// here must balance the closes at the end.
			if (DropShadow)
			{
				writer.AddStyleAttribute(HtmlTextWriterStyle.Height,"100%");
				writer.AddAttribute(HtmlTextWriterAttribute.Rowspan, "2");
				writer.RenderBeginTag(HtmlTextWriterTag.Td);

				writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
				writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
				writer.AddStyleAttribute(HtmlTextWriterStyle.Height,"100%");
				writer.AddStyleAttribute(HtmlTextWriterStyle.Width,"6");
				writer.RenderBeginTag(HtmlTextWriterTag.Table);

				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "confirmShadowTopRight");
                writer.RenderBeginTag(HtmlTextWriterTag.Td); writer.Write(emptyImg); writer.RenderEndTag();
				writer.RenderEndTag();

				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				writer.AddStyleAttribute(HtmlTextWriterStyle.Height,"100%");
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "confirmShadowRightBkg");
                writer.RenderBeginTag(HtmlTextWriterTag.Td); writer.Write(emptyImg); writer.RenderEndTag();
				writer.RenderEndTag();

				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "confirmShadowBottomRight");
                writer.RenderBeginTag(HtmlTextWriterTag.Td); writer.Write(emptyImg); writer.RenderEndTag();
				writer.RenderEndTag();

				writer.RenderEndTag();
				writer.RenderEndTag();
				writer.RenderEndTag();

				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "confirmShadowBottomTable");
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
				writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
				writer.AddStyleAttribute(HtmlTextWriterStyle.Width,"100%");
				writer.RenderBeginTag(HtmlTextWriterTag.Table);
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "confirmShadowBottomLeft");

                // The bottom left cell needs a 10 pixel wide image, or the shadow does not show.
                writer.RenderBeginTag(HtmlTextWriterTag.Td); 
                // Empty image for TD with class confirmShadowBottomLeft; W = 10px, H = 1px
                // too see dropshadow at all
                writer.Write("<img width=\"10\" height=\"1\" src=\"/SPS/Portal/Images/Empty.gif\"/>");
                writer.RenderEndTag();

				writer.AddAttribute(HtmlTextWriterAttribute.Class, "confirmShadowBottomBkg");
                writer.RenderBeginTag(HtmlTextWriterTag.Td); writer.Write(emptyImg); writer.RenderEndTag();
				writer.RenderEndTag();

				writer.RenderEndTag();
				writer.RenderEndTag();

			}
			// Closes the row still open, then the outer table.
			writer.RenderEndTag();

			writer.RenderEndTag();
		}

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.Init"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected override void OnInit(System.EventArgs e)
		{
			// Scripts are registered in OnInit, so Buttons and PopupEvents must be filled by
			// markup or before Init for the client object to see them.
			RegisterScripts();
			base.OnInit(e);
		}

        /// <summary>
        /// Render java script content for client-side processing
        /// </summary>
        private void RegisterScripts()
        {
            ScriptHelper.RegisterScriptFile("~/Portal/Controls/Popup.js");
            // Declares a global script variable named after ID, so two popups with the same ID on
            // one page clash; buttons and hide calls refer to it by that name.
            string script = String.Format("var {0} = new talnerex.Popup('{1}','{2}', {3}, {4});", ID, ClientID, MessageContainerID, PopupButtonsAsJSArray, PopupEvents.SerializeToJson());

            // Registration is keyed by type and ID; a second block with the same key is ignored.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), ID, script, true);
        }
        

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {

            // Runs in PreRender, after child controls have been created, so the focus list sees
            // them.
            InitPopupTabIndexes();

            base.OnPreRender(e);
        }

		#region Panel members
		/// <summary>
		/// Renders the HTML opening tag of the control to the specified writer.
		/// </summary>
		/// <param name="writer">A <see cref="T:System.Web.UI.HtmlTextWriter"/> that represents the output stream to render HTML content on the client.</param>
		public override void RenderBeginTag(global::System.Web.UI.HtmlTextWriter writer)
		{
			// The content table uses a fixed layout filling the panel; its open row and cell are
			// closed at the start of RenderEndTag.
			base.RenderBeginTag(writer);

			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Style, "width:100%;height:100%;table-layout:fixed;");
			writer.RenderBeginTag(HtmlTextWriterTag.Table);

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Style,"width:100%;height:100%");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
		}
		/// <summary>
		/// Renders the HTML closing tag of the control into the specified writer.
		/// </summary>
		/// <param name="writer">A <see cref="T:System.Web.UI.HtmlTextWriter"/> that represents the output stream to render HTML content on the client.</param>
		public override void RenderEndTag(global::System.Web.UI.HtmlTextWriter writer)
		{
			// Closes the content cell and row opened in RenderBeginTag, then adds the button row
			// to the same table.
			writer.RenderEndTag();
			writer.RenderEndTag();

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "popupButtonsCell");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);

            Type resourceType = typeof(PortalButton);
			for(int i = 0;i < Buttons.Count;i++)
			{
				PopupButton btnData = Buttons[i];
				string text = btnData.Text;

				// An explicit Text wins; the resource lookup only runs when Text is empty.
				if (String.IsNullOrEmpty(text) && btnData.TextResourceID.Length > 0)
				{
                    text = GRM.GetString(resourceType, btnData.TextResourceID);
				}

				// The text is escaped on the server and unescaped in the browser, so quotes in it
				// cannot end the script literal; Tag is inserted as is.
				string hideDialogCodePart = String.Format(" {0}.hide({{ButtonTag:'{1}',ButtonText:unescape('{2}')}});", ID, btnData.Tag,  Microsoft.JScript.GlobalObject.escape(text));

				// A client click handler is called as name(popup, event), and a false result stops
				// the hide and the postback.
				string script = btnData.OnClientClick.Length > 0
					? string.Format("if(!{0}({1}, event)) return false;", btnData.OnClientClick, ID)
					: string.Empty;

				script += hideDialogCodePart;

				PortalButton btn = new PortalButton();
				btn.Text = text;
				btn.Tag = btnData.Tag;
				btn.ProgressBarTitle = btnData.ProgressBarTitle;
				btn.ProgressBarDescription = btnData.ProgressBarDescription;
				btn.ProgressBarTitleResourceID = btnData.ProgressBarTitleResourceID;
				btn.ProgressBarDescriptionResourceID = btnData.ProgressBarDescriptionResourceID;

				// The id must match GenerateIdForButton, which the focus order list also uses.
				btn.ID = GenerateIdForButton(i);
				btn.RegisterProgressBar(Page, writer);
				btn.OnClientClick = script;

				// Only the last button is marked major.
				if(i == Buttons.Count - 1)
				{
					btn.IsMajor = true;
				}
				btn.RenderControl(writer);
				
			}
			writer.RenderEndTag();
			writer.RenderEndTag();
			writer.RenderEndTag();

			base.RenderEndTag(writer);
		}
		#endregion
		#endregion

		#region Tab Index
		/// <summary>
		/// Initialize popup tab indexes
		/// Register java script startup statement that contains the ids of all
		/// focusable popup elements
		/// </summary>
		private void InitPopupTabIndexes()
		{
			// Child controls come first, then buttons, which sets the tab order on the client.
			FillFocusableElementsId(Controls, ref _focusableElementsClientId);

			// add buttons id to list
			for (int i = 0; i < Buttons.Count; i++)
			{
                    _focusableElementsClientId.Add(GenerateIdForButton(i));
			}

			// generate static java script statement
			List<string> preparedList = new List<string>();
			_focusableElementsClientId.ForEach(clientId => preparedList.Add(String.Format("'{0}'",clientId)));
			// Registered as a startup script so it runs after the client object created by the
			// script block exists.
			string script = String.Format("{0}.FocusableElementsId = [{1}];",ID, String.Join(",",preparedList.ToArray()));
            PageHelper.RegisterStartupJS(Page, ClientID + "FocusableElementsId", script);
		}
		#endregion

		#region Localization
		/// <summary>
		/// Provides logic of localization
		/// </summary>
		/// <param name="id">resource ID to localize</param>
		/// <returns>localized string.</returns>
		public override string GetPageString(string id)
		{
			return GRM.GetString(typeof (Popup),id);
		}
		#endregion

		#region Private Block
		private string PopupButtonsAsJSArray
		{
			get
			{
				List<string> propertyList = new List<string>();
				foreach (PopupButton btn in Buttons)
				{
					propertyList.Add(String.Format("{{Tag:'{0}'}}",btn.Tag));
				}
				return String.Format("[{0}]", String.Join(",", propertyList.ToArray()));
			}
		}

		#region Retrive All Focusable Elements
		/// <summary>
		/// Depth first walk; each control is checked before its own children.
		/// </summary>
		private void FillFocusableElementsId(ControlCollection controls, ref List<string> elementsClientId)
		{
			if (controls != null)
			{
				foreach (Control ctrl in controls)
				{
					FillFocusableElementsId(ctrl, ref elementsClientId);
					FillFocusableElementsId(ctrl.Controls, ref elementsClientId);
				}
			}
		}

		private void FillFocusableElementsId(Control control, ref List<string> elementsId)
		{
			// Creates the list on first use, which is why it is passed by reference.
			if(elementsId == null)
				elementsId = new List<string>();

			if(control != null)
			{
				// Only visible controls of the listed types count; a visible control inside a
				// hidden parent is still added.
				if(control is HtmlControl)
				{
					if(
						(control is HtmlInputButton) ||
						(control is HtmlInputCheckBox) ||
						(control is HtmlAnchor) ||
						(control is HtmlInputRadioButton) ||
						(control is HtmlInputText) ||
						(control is HtmlInputFile) ||
						(control is HtmlInputPassword) ||
						(control is HtmlInputReset) ||
						(control is HtmlInputSubmit) ||
						(control is HtmlButton) ||
						(control is HtmlLink) ||
						(control is HtmlSelect) ||
						(control is HtmlTextArea)
						)
					{
						HtmlControl htmlControl = (HtmlControl) control;
						if (htmlControl.Visible)
						{
							elementsId.Add(htmlControl.ClientID);
						}
					}
				}
				else if(control is WebControl)
				{
                    // This type is checked before the generic list and adds ClientControlID
                    // instead of ClientID.
                    if (control is talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink)
                    {
                        talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink ctrl = (talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink)control;
                        if (ctrl.Visible)
                        {
                            elementsId.Add(ctrl.ClientControlID);
                        }
                    }
                    else
                    {
                        if(
                            (control is Button) ||
                            (control is CheckBox) ||
                            (control is DropDownList) ||
                            (control is HyperLink) ||
                            (control is ImageButton) ||
                            (control is LinkButton) ||
                            (control is ListBox) ||
                            (control is RadioButton) ||
                            (control is TextBox)
                            )
                        {
                            WebControl webControl = (WebControl) control;
                            if (webControl.Visible)
                            {
                                elementsId.Add(webControl.ClientID);
                            }
                        }
                    }
				}
			}
		}
		#endregion
		/// <summary>
		/// E.g. client id "ctl00_confirm" and index 2 give "ctl00_confirm_popupButton_2".
		/// </summary>
		private string GenerateIdForButton(int buttonIndex)
		{
			return string.Format("{0}_popupButton_{1}", ClientID, buttonIndex);
		}
		#endregion

		private bool _dropShadow;

		private PopupButtonCollection _popupButtons = null;

		private List<string> _focusableElementsClientId = new List<string>();
	}
}
