<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.ChangeDetails" CodeBehind="ChangeDetails.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="Change" Src="~/Portal/Pages/Support/UserControls/Change.ascx" %>
<%@ Register TagPrefix="uc" TagName="ChangeProgress" Src="~/Portal/Pages/Support/UserControls/ChangeProgress.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <c1:Panel id="ChangePanel" runat="server" />
  <uc:Change id="ChangeControl" runat="server" />
  <uc:ChangeProgress id="ChangeProgressControl" runat="server" />
</asp:Content>
