<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.HardwaresList" CodeBehind="HardwaresList.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:PagedDataList id="hardwareItems" runat="server" />
<table id="mainTable" runat="server"></table>
