<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.UserControls.PersonalData" CodeBehind="PersonalData.ascx.cs" %>
<%@ Register TagPrefix="uc" TagName="PersonalDataActions" Src="~/Portal/Pages/Homepage/UserControls/PersonalDataActions.ascx" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="PersonalDataCommon" Src="~/Portal/Pages/Homepage/UserControls/PersonalDataCommon.ascx" %>
<%@ Register TagPrefix="uc" TagName="PersonalDataDelegation" Src="~/Portal/Pages/Homepage/UserControls/PersonalDataDelegation.ascx" %>
<%@ Register TagPrefix="uc" TagName="PersonalDataContactInfo" Src="~/Portal/Pages/Homepage/UserControls/PersonalDataContactInfo.ascx" %>
<uc:PersonalDataActions id="personalDataActions" runat="server" />
<c1:Panel id="personalDataPanel" runat="server" />
<uc:PersonalDataCommon id="personalDataCommon" runat="server" />
<c1:Panel id="delegationPanel" runat="server" />
<uc:PersonalDataDelegation id="personalDataDelegation" runat="server" />
<c1:Panel id="contactInfoPanel" runat="server" />
<uc:PersonalDataContactInfo id="personalDataContactInfo" runat="server" />
<div id="buttonsContainer" runat="server"></div>
<c1:PortalButton id="buttonCancel" runat="server" />
<c1:PortalButton id="buttonSubmit" runat="server" />
