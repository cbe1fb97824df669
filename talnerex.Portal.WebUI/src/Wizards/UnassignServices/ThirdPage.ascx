<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.UnassignServices.ThirdPage" CodeBehind="ThirdPage.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.Portal.WebUI.Controls" Assembly="talnerex.Portal.WebUI" %>
<asp:RadioButton id="DeliveryToRecipient" runat="server" />
<asp:RadioButton id="DeliveryToAddress" runat="server" />
<table>
<tr><td id="RecipientStringCell" runat="server"></td><td><c1:TextBoxLink id="DeliveryRecipient" runat="server" /></td></tr>
<tr><td id="LocationStringCell" runat="server"></td><td><c1:TextBoxLink id="DeliveryLocation" runat="server" /></td></tr>
<tr><td id="StreetStringCell" runat="server"></td><td><asp:TextBox id="DeliveryStreet" runat="server" /></td></tr>
<tr><td id="ZipStringCell" runat="server"></td><td><asp:TextBox id="DeliveryZip" runat="server" /></td></tr>
<tr><td id="CityStringCell" runat="server"></td><td><asp:TextBox id="DeliveryCity" runat="server" /></td></tr>
<tr><td id="CountryStringCell" runat="server"></td><td><c2:SPSDropDown id="DeliveryCountry" runat="server" /></td></tr>
<tr><td id="CommentsStringCell" runat="server"></td><td><asp:TextBox id="DeliveryComments" runat="server" /></td></tr>
</table>
