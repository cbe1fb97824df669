<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SVCServiceBookingType.General" CodeBehind="General.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<asp:TextBox id="TargetType" runat="server" />
<c1:SpsTextBoxLink id="SVCServiceBookingClassBaseServiceForm1" runat="server" />
<c1:SpsTextBoxLink id="SVCServiceBookingClassBaseInstance1" runat="server" />
<c1:SpsTextBoxLink id="SVCServiceBookingClassBaseTarget" runat="server" />
<c1:TextBoxLink id="AdditionalServiceTBL" runat="server" />
<c1:TextBoxLink id="ServiceTargetTBL" runat="server" />
