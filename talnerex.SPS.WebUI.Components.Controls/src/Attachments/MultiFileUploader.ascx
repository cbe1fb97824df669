<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Attachments.MultiFileUploader" CodeBehind="MultiFileUploader.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<c1:RadProgressManager id="RadProgressManager1" runat="server" />
<c1:RadAsyncUpload id="RadAsyncUploadMFU1" runat="server" />
