/*
 * Serves a popup that hosts a custom request form. On the first request it adds the Close, Cancel
 * and Continue buttons. On every load it sets the popup title and pixel size and registers
 * AjaxPropertyDialog for Ajax calls. RegisterScripts includes the client script and emits
 * variables that create a talnerex.CustomForm object over the popup's buttons. That object is
 * assigned both to a variable named after the popup ID and to CustomFormPopup, and it receives the
 * localized description templates and the display option.
 */
using System;
using System.Threading;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.JScript;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.CustomForm;
using talnerex.Portal.UI.Utility;


namespace talnerex.Portal.UI.UserControls
{
    /// <summary>
    /// Popup that hosts a custom request form. Its client-side behaviour comes from
    /// talnerex.CustomForm in FillCustomForm.js.
    /// </summary>
    public class FillCustomForm : BaseUserControl
    {
        /// <summary>
        /// The default popup size is 800 pixels wide by 600 high. Changes must be made before
        /// OnLoad, because InitControls applies these values there.
        /// </summary>
        private int _popupDialogHeight = 600;
        private int _popupDialogWidth = 800;
        private bool _showPopupAfterContentLoaded = false;

        protected Confirmation DiscardChangesConfirm;
        protected Confirmation FillMandatoryFields;
        protected Popup customFormPopup;
        protected HtmlTableCell customFormDescription;
        protected HtmlTable customForm;

        public override HtmlTable MainTableControl
        {
            get
            {
                return customForm;
            }
        }

        public string PopupID
        {
            get
            {
                return customFormPopup.ID;
            }
        }

        public bool IsOrderForm
        {
            get
            {
                // A missing or non-boolean view state entry reads as false.
                return ViewState["IsOrderForm"] is Boolean ? (bool)ViewState["IsOrderForm"] : false;
            }
            set
            {
                ViewState["IsOrderForm"] = value;
            }
        }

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
        /// This value is written into the client script as the literal true or false.
        /// </summary>
        public bool ShowPopupAfterContentLoaded
        {
            get { return _showPopupAfterContentLoaded; }
            set { _showPopupAfterContentLoaded = value; }
        }

        #region Init controls (not use Page.Load event)

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.InitControls();

            // AjaxPropertyDialog is registered on every load, postbacks included.
            Ajax.Utility.RegisterTypeForAjax(typeof(AjaxPropertyDialog), Page);
        }

        private void InitControls()
        {
            // Buttons are built only on the first request, not on postbacks. The header and size
            // below are reapplied on every load.
            if (!this.IsPostBack)
            {
                this.InitCustomForm();
            }

            this.customFormPopup.HeaderText = GetPageString("Title");
            this.customFormPopup.Width = Unit.Pixel(PopupDialogWidth);
            this.customFormPopup.Height = Unit.Pixel(PopupDialogHeight);
        }
        #endregion

        #region RegisterScript

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            // reg js include
            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/UserControls/FillCustomForm.js"));

            // {1} is the popup ID and becomes the client variable name. The description templates
            // are escaped with JScript escape on the server and passed through unescape on the
            // client, so quotes or line breaks in the localized text cannot end the string literal
            // early.
            string scriptBlock = string.Format(
                    @"var customFormFrameID = 'customFormFrame';
						var customFormDescriptionControlID = '{4}';
						var customFormPopupControlID = '{0}';
						{1} = CustomFormPopup = new talnerex.CustomForm(customFormPopupControlID, {1}.Buttons);
						var progressFormUrl = '{2}'; 
						var currentCultureName = '{3}'; 
						{1}.ForServiceDescriptionTemplate = unescape('{5}');
						{1}.ForOrderDescriptionTemplate = unescape('{6}');
						{1}.ShowPopupAfterContentLoaded = {7};
						var currentLanguageName = '{8}';
						",
                    customFormPopup.ClientID, PopupID, this.ResolveUrl("~/Portal/Pages/CustomForm/SPSProgressForm.html"),
                    Thread.CurrentThread.CurrentCulture.Name, customFormDescription.ClientID, GlobalObject.escape(GetPageString("FormDescription.Service")), GlobalObject.escape(GetPageString("FormDescription.Order")), ShowPopupAfterContentLoaded.ToString().ToLower(),
                    Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName
            );

            PageHelper.RegisterStartupJS(this.Page, "FillCustomFormVariables", scriptBlock);
        }

        #endregion

        #region Init fill technical forms

        /// <summary>
        /// Buttons are added in the order Close, Cancel, Continue. Close carries no client click
        /// handler, while Cancel and Continue call OnCustomFormCancel and OnCustomFormSubmit.
        /// </summary>
        protected void InitCustomForm()
        {
            // close button
            PopupButton closeButton = new PopupButton();
            closeButton.TextResourceID = "Button.Close";
            closeButton.Tag = "close";

            customFormPopup.Buttons.Add(closeButton);

            // cancel button
            PopupButton cancelButton = new PopupButton();
            cancelButton.TextResourceID = "Button.Cancel";
            cancelButton.OnClientClick = "OnCustomFormCancel";
            cancelButton.Tag = "cancel";

            // send button
            PopupButton continueButton = new PopupButton();
            continueButton.TextResourceID = "Button.Continue";
            continueButton.OnClientClick = "OnCustomFormSubmit";
            continueButton.Tag = "continue";

            customFormPopup.Buttons.Add(cancelButton);
            customFormPopup.Buttons.Add(continueButton);
        }

        #endregion
    }
}
