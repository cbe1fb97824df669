<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.Decide.ThirdPage" CodeBehind="ThirdPage.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:ObjectLink id="ApproveLink" runat="server" />
<c1:ObjectLink id="DeclineLink" runat="server" />
