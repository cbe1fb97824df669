<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.AssignServices.ThirdPage" CodeBehind="ThirdPage.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.Portal.WebUI.Controls" Assembly="talnerex.Portal.WebUI" %>
<asp:RadioButton id="DeliveryToRecipient" runat="server" />
<asp:RadioButton id="DeliveryToAddress" runat="server" />
<c1:TextBoxLink id="DeliveryRecipient" runat="server" />
<c1:TextBoxLink id="DeliveryLocation" runat="server" />
<asp:TextBox id="DeliveryStreet" runat="server" />
<asp:TextBox id="DeliveryZip" runat="server" />
<asp:TextBox id="DeliveryCity" runat="server" />
<c2:SPSDropDown id="DeliveryCountry" runat="server" />
<asp:TextBox id="DeliveryComments" runat="server" />
