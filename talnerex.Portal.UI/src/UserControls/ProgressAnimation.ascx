<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.ProgressAnimation" CodeBehind="ProgressAnimation.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:Popup id="progressAnimationPopup" runat="server" />
<table><tr><td id="descriptionContainer" runat="server"></td></tr></table>
<table id="mainTable" runat="server"></table>
