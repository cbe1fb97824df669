namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    public partial class OrderDeliveryInformation
    {
        protected global::System.Web.UI.WebControls.RadioButton radioButtonPickupFromRecipients;
        protected global::System.Web.UI.WebControls.RadioButton radioButtonPickupFromAnotherPerson;
        protected global::System.Web.UI.WebControls.RadioButton radioButtonPickupFromAddress;
        protected global::talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink recipientTextBoxLink;
        protected global::System.Web.UI.WebControls.TextBox streetInput;
        protected global::talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink locationTextBoxLink;
        protected global::System.Web.UI.WebControls.TextBox zipInput;
        protected global::System.Web.UI.WebControls.TextBox cityInput;
        protected global::talnerex.Portal.UI.Controls.PortalDropDown countryDropDown;
        protected global::System.Web.UI.HtmlControls.HtmlTextArea commentsTextArea;
        protected global::talnerex.Portal.UI.Controls.PortalButton buttonPrevious;
        protected global::talnerex.Portal.UI.Controls.PortalButton buttonSubmit;
        protected global::talnerex.Portal.UI.Controls.PortalButton btnEmpty;
        protected global::System.Web.UI.UpdatePanel UpdatePanel;
        protected global::System.Web.UI.WebControls.HiddenField hiddenSubmitResult;
        protected global::System.Web.UI.HtmlControls.HtmlTable mainTable;
        protected global::System.Web.UI.HtmlControls.HtmlTable buttonsPlaceHolder;
        protected global::System.Web.UI.HtmlControls.HtmlTable AllDeliveryInformationPlaceHolder;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow radioButtonOtherPlaceHolder;
        protected global::System.Web.UI.WebControls.PlaceHolder radioButtonsPlaceHolder;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow radionButtonPersonAddressTr;
        protected global::System.Web.UI.WebControls.Button submitBtn;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell recipientLabelCell;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell streetLabelCell;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell locationLabelCell;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell zipCityLabelCell;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell countryLabelCell;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell commentsLabelCell;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell instructionLabelCell;
        protected global::System.Web.UI.HtmlControls.HtmlTable RebookInformationTable;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell rebookRecipientLabelCell;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell rebookCostCenterLabelCell;
        protected global::talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink rebookRecipientTextBoxLink;
        protected global::talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink rebookCostCenterTextBoxLink;
        protected global::System.Web.UI.WebControls.HiddenField hiddenRelatedBookings;
    }
}
