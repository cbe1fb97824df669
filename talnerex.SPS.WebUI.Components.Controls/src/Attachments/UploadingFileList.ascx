<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Attachments.UploadingFileList" CodeBehind="UploadingFileList.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<c1:RadProgressArea id="RadProgressAreaMFU1" runat="server" />
