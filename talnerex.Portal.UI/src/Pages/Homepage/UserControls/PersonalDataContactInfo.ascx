<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.UserControls.PersonalDataContactInfo" CodeBehind="PersonalDataContactInfo.ascx.cs" %>
<table id="mainTable" runat="server"></table>
<table><tr><td id="ContactInfoTextCell" runat="server"></td></tr></table>
<table><tr><td id="ContactInfoDisabledTextCell" runat="server"></td></tr></table>
<asp:Image id="Image2" runat="server" />
<asp:TextBox id="BusinessPhoneTextBox" runat="server" />
<asp:TextBox id="MobilePhoneTextBox" runat="server" />
<asp:TextBox id="FaxTextBox" runat="server" />
<asp:TextBox id="PrivatPhoneTextBox" runat="server" />
<asp:TextBox id="PagerTextBox" runat="server" />
<asp:TextBox id="IpPhoneTextBox" runat="server" />
<asp:TextBox id="StreetTextBox" runat="server" />
<asp:TextBox id="ZipCodeTextBox" runat="server" />
<asp:TextBox id="CityTextBox" runat="server" />
<asp:TextBox id="PoBoxTextBox" runat="server" />
<asp:TextBox id="ZipCodePoBoxTextBox" runat="server" />
<asp:TextBox id="CountryTextBox" runat="server" />
<asp:TextBox id="FederalStateTextBox" runat="server" />
