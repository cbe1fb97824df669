<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Forms.SearchCreate" CodeBehind="SearchCreate.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Trees" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:BaseTree id="searchTree" runat="server" />
