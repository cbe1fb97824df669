<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.BrowseObjects.AssocObjAttribs" CodeBehind="AssocObjAttribs.ascx.cs" %>
<table><tr id="AccountSelector" runat="server"><td></td></tr></table>
<table><tr id="ComputerSelector" runat="server"><td></td></tr></table>
<asp:DropDownList id="Accounts" runat="server" />
<asp:DropDownList id="Computers" runat="server" />
