<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SVCApprovalTaskType.Order" CodeBehind="Order.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.DatePicker" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c3" Namespace="talnerex.Portal.WebUI.Controls" Assembly="talnerex.Portal.WebUI" %>
<c3:SPSDropDown id="StatusList" runat="server" />
<c2:DatePicker id="Submitted" runat="server" />
<c1:TextBoxLink id="RequestorLink" runat="server" />
<c1:TextBoxLink id="RecipientLink" runat="server" />
<c1:TextBoxLink id="CostCenterLink" runat="server" />
<asp:TextBox id="Comment" runat="server" />
