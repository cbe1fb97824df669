<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SPSSelfServiceOrderItemType.General" CodeBehind="General.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:SpsObjectGridEx id="SPSSelfServiceOrderItemClassBaseBookings11111" runat="server" />
<c1:SpsTextBoxLink id="SPSSelfServiceOrderItemClassBaseOrderForm" runat="server" />
