<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.FillTechnicalTarget" CodeBehind="FillTechnicalTarget.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<div id="serviceNameSpan" runat="server"></div>
<div id="accountDiv" runat="server"></div>
<div id="computerDiv" runat="server"></div>
<input type="checkbox" id="BrowseAllComputers" runat="server" />
<c1:TextBoxLink id="tblAccount" runat="server" />
<c1:TextBoxLink id="tblComputer" runat="server" />
<c2:Popup id="technicalTargetPopup" runat="server" />
<input type="radio" id="ADAccountRadioButton" runat="server" />
<input type="radio" id="ComputerRadioButton" runat="server" />
<input type="radio" id="ServiceRadioButton" runat="server" />
<div id="ShowAllComputersSpan" runat="server"></div>
<c1:TextBoxLink id="tblService" runat="server" />
<div id="serviceDiv" runat="server"></div>
<input type="checkbox" id="UseSameTargetCheckbox" runat="server" />
<div id="UseSameTargetForServicesDiv" runat="server"></div>
<div id="mobileDiv" runat="server"></div>
<c1:TextBoxLink id="tblMobile" runat="server" />
