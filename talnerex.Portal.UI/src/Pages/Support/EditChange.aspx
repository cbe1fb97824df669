<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.EditChange" CodeBehind="EditChange.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="ChangeForm" Src="~/Portal/Pages/Support/UserControls/ChangeForm.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <c1:Panel id="editChangePanel" runat="server" />
  <uc:ChangeForm id="changeForm" runat="server" />
</asp:Content>
