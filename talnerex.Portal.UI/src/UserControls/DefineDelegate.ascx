<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.DefineDelegate" CodeBehind="DefineDelegate.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c3" Namespace="talnerex.SPS.WebUI.Components.Controls.DatePicker" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:Popup id="DefineDelegatePopup" runat="server" />
<c2:TextBoxLink id="tblDelegatedUser" runat="server" />
<c3:DatePicker id="startDate" runat="server" />
<c3:DatePicker id="endDate" runat="server" />
<table id="mainTable" runat="server"></table>
