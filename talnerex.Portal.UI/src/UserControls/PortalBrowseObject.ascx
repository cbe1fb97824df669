<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.PortalBrowseObject" CodeBehind="PortalBrowseObject.ascx.cs" %>
<portal:Popup id="PortalBrowseObjectPopup" runat="server" />
