<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Controls.LayerControl.LayerView" CodeBehind="LayerView.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Grids" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:BasicGrid id="TabGrid" runat="server" />
