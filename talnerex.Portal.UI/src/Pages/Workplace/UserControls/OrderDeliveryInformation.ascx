<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.OrderDeliveryInformation" CodeBehind="OrderDeliveryInformation.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<asp:RadioButton id="radioButtonPickupFromRecipients" runat="server" />
<asp:RadioButton id="radioButtonPickupFromAnotherPerson" runat="server" />
<asp:RadioButton id="radioButtonPickupFromAddress" runat="server" />
<c2:TextBoxLink id="recipientTextBoxLink" runat="server" />
<asp:TextBox id="streetInput" runat="server" />
<c2:TextBoxLink id="locationTextBoxLink" runat="server" />
<asp:TextBox id="zipInput" runat="server" />
<asp:TextBox id="cityInput" runat="server" />
<c1:PortalDropDown id="countryDropDown" runat="server" />
<textarea id="commentsTextArea" runat="server"></textarea>
<c1:PortalButton id="buttonPrevious" runat="server" />
<c1:PortalButton id="buttonSubmit" runat="server" />
<c1:PortalButton id="btnEmpty" runat="server" />
<asp:HiddenField id="hiddenSubmitResult" runat="server" />
<table id="mainTable" runat="server"></table>
<table id="buttonsPlaceHolder" runat="server"></table>
<table id="AllDeliveryInformationPlaceHolder" runat="server"></table>
<table><tr id="radioButtonOtherPlaceHolder" runat="server"><td></td></tr></table>
<asp:PlaceHolder id="radioButtonsPlaceHolder" runat="server" />
<table><tr id="radionButtonPersonAddressTr" runat="server"><td></td></tr></table>
<asp:Button id="submitBtn" runat="server" />
<table><tr><td id="recipientLabelCell" runat="server"></td></tr></table>
<table><tr><td id="streetLabelCell" runat="server"></td></tr></table>
<table><tr><td id="locationLabelCell" runat="server"></td></tr></table>
<table><tr><td id="zipCityLabelCell" runat="server"></td></tr></table>
<table><tr><td id="countryLabelCell" runat="server"></td></tr></table>
<table><tr><td id="commentsLabelCell" runat="server"></td></tr></table>
<table><tr><td id="instructionLabelCell" runat="server"></td></tr></table>
<table id="RebookInformationTable" runat="server"></table>
<table><tr><td id="rebookRecipientLabelCell" runat="server"></td></tr></table>
<table><tr><td id="rebookCostCenterLabelCell" runat="server"></td></tr></table>
<c2:TextBoxLink id="rebookRecipientTextBoxLink" runat="server" />
<c2:TextBoxLink id="rebookCostCenterTextBoxLink" runat="server" />
<asp:HiddenField id="hiddenRelatedBookings" runat="server" />
