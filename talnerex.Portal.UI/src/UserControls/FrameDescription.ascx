<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.FrameDescription" CodeBehind="FrameDescription.ascx.cs" %>
<input type="hidden" id="HiddenDescription" runat="server" />
<iframe id="DescriptionFrame" runat="server"></iframe>
