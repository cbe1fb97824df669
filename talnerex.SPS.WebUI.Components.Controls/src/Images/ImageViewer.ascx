<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Images.ImageViewer" CodeBehind="ImageViewer.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<asp:Image id="Image" runat="server" />
<c1:SPSImageSelector id="ImageSelector" runat="server" />
