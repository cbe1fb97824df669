<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.UserControls.PersonsSearchPanel" CodeBehind="PersonsSearchPanel.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:Panel id="personsSearchPanel" runat="server" />
<table id="mainTable" runat="server"></table>
<asp:TextBox id="nameInput" runat="server" />
<c1:PortalButton id="buttonSearch" runat="server" />
<asp:CheckBox id="chbEmployees" runat="server" />
<asp:CheckBox id="chbBusContacts" runat="server" />
<asp:CheckBox id="chbBusPartners" runat="server" />
<asp:Repeater id="AlphabetID" runat="server" />
<asp:HiddenField id="hfRepeaterLinks" runat="server" />
