<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Forms.Search" CodeBehind="Search.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Menues" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.MsgExchange" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="SearchPanel" Src="~/Controls/Search/SearchPanel.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <asp:ScriptManager id="scriptManager" runat="server" />
  <c1:M42FormDecorator id="FormDecorator1" runat="server" />
  <c1:MsgSender id="MessageSender" runat="server" />
  <c1:NewPopupMenu id="newPopupMenu" runat="server" />
  <uc:SearchPanel id="searchPanel" runat="server" />
  <input type="hidden" id="FilterStructure" runat="server" />
  <input type="hidden" id="EraseSelectedRows" runat="server" />
  <asp:HiddenField id="RunTaskInfo" runat="server" />
  <c1:M42UpdatePanel id="searchUpdatePanel" runat="server">
    <ContentTemplate>
      <c1:FragmentGridStandardQuery id="resultGrid" runat="server" />
    </ContentTemplate>
  </c1:M42UpdatePanel>
  <asp:UpdateProgress id="searchUpdateProgress" runat="server" AssociatedUpdatePanelID="searchUpdatePanel"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
  <asp:Literal id="lScript" runat="server" />
</form>
</body>
</html>
