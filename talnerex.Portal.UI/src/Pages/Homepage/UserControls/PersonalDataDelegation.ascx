<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.UserControls.PersonalDataDelegation" CodeBehind="PersonalDataDelegation.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.DatePicker" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c3" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<table id="mainTable" runat="server"></table>
<c1:TextBoxLink id="DelegatedUserTextBoxLink" runat="server" />
<c2:DatePicker id="DelegationStartDate" runat="server" />
<c2:DatePicker id="DelegationEndDate" runat="server" />
<div id="buttonsContainer" runat="server"></div>
<c3:PortalButton id="buttonClear" runat="server" />
<c3:Confirmation id="DelegationInfoDeletedConfirmation" runat="server" />
