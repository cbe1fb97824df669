<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.Ownership.OwnershipSection" CodeBehind="OwnershipSection.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:SpsTextBoxLink id="OU" runat="server" />
<c1:SpsTextBoxLink id="CostCenter" runat="server" />
<c1:SpsTextBoxLink id="Location" runat="server" />
<table id="OwnershipContainer" runat="server"></table>
