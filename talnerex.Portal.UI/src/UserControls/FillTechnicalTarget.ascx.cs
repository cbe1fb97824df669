/*
 * Serves a popup for picking the target of a request. On the first request it sets the header,
 * adds OK, Cancel and Submit buttons, and shows or hides the browse-all-computers span. On every
 * load it sets the lookup filters for computers and mobile devices. RegisterScripts then emits a
 * script that builds a talnerex.TechnicalTargetForm object, held both in a variable named after
 * the popup ID and in TargetRequestPopup. The script fills that object with the client IDs of the
 * lookups, containers, radio buttons and checkboxes, plus the current order recipient and the
 * all-target selection setting.
 */
using System;
using System.Web.UI.HtmlControls;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

namespace talnerex.Portal.UI.UserControls
{
    /// <summary>
    /// Popup for choosing the target of a request: an account, computer, service or mobile device.
    /// The client object is talnerex.TechnicalTargetForm.
    /// </summary>
    public class FillTechnicalTarget : BaseUserControl
    {
        protected HtmlGenericControl serviceNameSpan;
        protected HtmlGenericControl accountDiv;
        protected HtmlGenericControl computerDiv;
        protected HtmlInputCheckBox BrowseAllComputers;
        protected TextBoxLink tblAccount;
        protected TextBoxLink tblComputer;
        protected Popup technicalTargetPopup;
        protected HtmlInputRadioButton ADAccountRadioButton;
        protected HtmlInputRadioButton ComputerRadioButton;
        protected HtmlInputRadioButton ServiceRadioButton;
        protected HtmlGenericControl ShowAllComputersSpan;
        protected TextBoxLink tblService;
        protected HtmlGenericControl serviceDiv;
        protected HtmlInputCheckBox UseSameTargetCheckbox;
        protected HtmlGenericControl UseSameTargetForServicesDiv;
        protected HtmlGenericControl mobileDiv;
        protected TextBoxLink tblMobile;

        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get
            {
                // No main table is exposed for this control.
                return null;
            }
        }

        public string PopupID
        {
            get
            {
                return this.technicalTargetPopup.ID;
            }
        }
        /// <summary>
        /// Indicates, that browse for all computers is enabled.
        /// </summary>
        public bool ShowBrowseAllComputers { get; set; }

        /// <summary>
        /// Browse-all defaults to on. A caller must set ShowBrowseAllComputers to false before
        /// OnLoad for the span to be hidden.
        /// </summary>
        public FillTechnicalTarget()
        {
            ShowBrowseAllComputers = true;
        }

        #region Init controls methods

        protected override void OnLoad(EventArgs e)
        {
            // Setup runs before base.OnLoad here, so the popup buttons and lookup filters are in
            // place before the base class's load handling.
            this.InitControls();

            base.OnLoad(e);
        }

        private void InitControls()
        {
            if (!this.IsPostBack)
            {
                InitTechnicalTargetPopup();

                // This is set only on the first request. Because Visible is changed after view
                // state tracking has started, the value is kept in view state across postbacks.
                this.ShowAllComputersSpan.Visible = ShowBrowseAllComputers;
            }
            // Filters are reapplied on every load, postbacks included.
            InitTextBoxLinks();
        }

        #endregion

        #region RegisterScript

        /// <summary>
        /// Each assignment line in the script starts with the popup ID as the client object name,
        /// followed by the value it receives. {17} is also the popup ID, so TargetRequestPopup
        /// points at the same object. For TextBoxLink controls, ClientControlID feeds the
        /// *TextBoxControlID properties and ClientID feeds the *ControlID properties.
        /// AllowAllTargetSelection is lowercased so it becomes a JavaScript boolean.
        /// </summary>
        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            // reg js include
            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/UserControls/FillTechnicalTarget.js"));

            // init js object
            string scriptBlock = string.Format(
                 @"	{0} = new talnerex.TechnicalTargetForm('{1}', {2}.Buttons);
						{3}.AccountTextBoxControlID = '{4}';
						{5}.ComputerTextBoxControlID = '{6}';
						{7}.AccountControlID = '{8}';
						{9}.ComputerControlID = '{10}';
						{11}.AccountDivId = '{12}';
						{13}.ComputerDivId = '{14}';
						{15}.BrowseAllComputersId='{16}';
						TargetRequestPopup = {17};
						{18}.ServiceNameSpanId ='{19}';
						{20}.OrderRecipient ='{21}';
						{22}.ADAccountRadionButtonControlId ='{23}';
						{24}.ComputerRadionButtonControlId ='{25}';
						{26}.AllowAllTargetSelection = {27};
						{28}.ServiceTextBoxControlID = '{29}';
						{30}.ServiceControlID = '{31}';
						{32}.ServiceDivId = '{33}';
						{34}.UseSameTargetCheckboxId = '{35}';
						{36}.UseSameTargetDivId = '{37}';
						{38}.ServiceRadioButtonControlId = '{39}';
						{40}.ServiceTextBoxControlID = '{41}';
						{42}.MobileTextBoxControlID = '{43}';
						{44}.MobileDivId = '{45}';
						{46}.MobileControlID = '{47}';",
                 PopupID, this.technicalTargetPopup.ClientID, this.PopupID,
                 this.PopupID, this.tblAccount.ClientControlID,
                 this.PopupID, this.tblComputer.ClientControlID,
                 this.PopupID, this.tblAccount.ClientID,
                 this.PopupID, this.tblComputer.ClientID,
                 this.PopupID, this.accountDiv.ClientID,
                 this.PopupID, this.computerDiv.ClientID,
                 this.PopupID, this.BrowseAllComputers.ClientID,
                 this.PopupID, this.PopupID,
                 this.PopupID, this.serviceNameSpan.ClientID,
                 this.PopupID, SessionHelper.CurrentOrderRecipient,
                 this.PopupID, this.ADAccountRadioButton.ClientID,
                 this.PopupID, this.ComputerRadioButton.ClientID,
                 this.PopupID, GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowAllTargetSelection.ToString().ToLower(),
                 this.PopupID, this.tblService.ClientControlID,
                 this.PopupID, this.tblService.ClientID,
                 this.PopupID, this.serviceDiv.ClientID,
                 this.PopupID, this.UseSameTargetCheckbox.ClientID,
                 this.PopupID, this.UseSameTargetForServicesDiv.ClientID,
                 this.PopupID, this.ServiceRadioButton.ClientID,
                 this.PopupID, this.tblService.ClientControlID,
                 this.PopupID, this.tblMobile.ClientControlID,
                 this.PopupID, this.mobileDiv.ClientID,
                 this.PopupID, this.tblMobile.ClientID);
            PageHelper.RegisterStartupJS(this.Page, "FillTechnicalTargetVariables", scriptBlock);

        }

        /// <summary>
        /// Restricts the computer lookup to records whose UsedInTypeSPSComputerType is set, and the
        /// mobile lookup to records whose UsedInTypeSPSAssetTypeMobile is set.
        /// </summary>
        private void InitTextBoxLinks()
        {
            this.tblComputer.WhereClause = " UsedInTypeSPSComputerType IS NOT NULL ";
            this.tblMobile.WhereClause = " UsedInTypeSPSAssetTypeMobile IS NOT NULL ";
        }

        #endregion

        #region Init fill technical forms

        /// <summary>
        /// Buttons are added in the order OK, Cancel, Submit. OK carries no client click handler,
        /// while Cancel and Submit call OnFillTargetCancel and OnFillTargetSubmit.
        /// </summary>
        protected void InitTechnicalTargetPopup()
        {
            this.technicalTargetPopup.HeaderText = GetPageString("Header");

            // ok button
            PopupButton okButton = new PopupButton
            {
                TextResourceID = "Button.Ok",
                Tag = "ok"
            };

            // cancel button
            PopupButton cancelButton = new PopupButton
            {
                TextResourceID = "Button.Cancel",
                OnClientClick = "OnFillTargetCancel",
                Tag = "cancel"
            };

            // send button
            PopupButton submitButton = new PopupButton
            {
                TextResourceID = "Button.Submit",
                OnClientClick = "OnFillTargetSubmit",
                Tag = "submit"
            };

            this.technicalTargetPopup.Buttons.Add(okButton);
            this.technicalTargetPopup.Buttons.Add(cancelButton);
            this.technicalTargetPopup.Buttons.Add(submitButton);
        }
        #endregion
    }
}
