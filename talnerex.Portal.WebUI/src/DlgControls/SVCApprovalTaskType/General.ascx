<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SVCApprovalTaskType.General" CodeBehind="General.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:SpsObjectGridEx id="SVCApprovalTaskClassBaseBookings" runat="server" />
