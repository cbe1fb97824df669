<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.UserControls.PersonalDataCommon" CodeBehind="PersonalDataCommon.ascx.cs" %>
<%@ Register TagPrefix="uc" TagName="UserPhotoSelector" Src="~/Portal/UserControls/UserPhotoSelector.ascx" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<table id="mainTable" runat="server"></table>
<table><tr><td id="PersonalDataTextCell" runat="server"></td></tr></table>
<table><tr><td id="PersonalDataDisabledTextCell" runat="server"></td></tr></table>
<asp:Image id="Image1" runat="server" />
<uc:UserPhotoSelector id="UserPhotoImageSelector" runat="server" />
<asp:TextBox id="FirstNameTextBox" runat="server" />
<asp:TextBox id="MinitialTextBox" runat="server" />
<asp:TextBox id="LastNameTextBox" runat="server" />
<c1:PortalDropDown id="SalutationDropDown" runat="server" />
<asp:TextBox id="LetterSalutationTextBox" runat="server" />
<asp:TextBox id="PositionTextBox" runat="server" />
<asp:TextBox id="EmailTextBox" runat="server" />
<c1:PortalDropDown id="CurrenciesDropDown" runat="server" />
<c1:PortalDropDown id="LanguageDropDown" runat="server" />
