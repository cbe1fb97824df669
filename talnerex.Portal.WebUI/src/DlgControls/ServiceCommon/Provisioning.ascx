<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.ServiceCommon.Provisioning" CodeBehind="Provisioning.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:SpsTextBoxLink id="SPSArticleClassBaseProvisioningProcess" runat="server" />
<c1:SpsDropDown id="SPSArticleClassBaseTargetType" runat="server" />
<c1:SpsDropDown id="SPSArticleClassBaseAllowIdenticalInstances" runat="server" />
<c1:SpsCheckBox id="SPSArticleClassBaseCreateMultipleBookings" runat="server" />
<c1:SpsDropDown id="SPSArticleClassBaseUninstallationMode" runat="server" />
<c1:SpsDropDown id="SPSArticleClassBaseRepairMode" runat="server" />
<asp:DropDownList id="SSPFormTypeDropDown" runat="server" />
<asp:DropDownList id="InstanceTypeDropDown" runat="server" />
<asp:TextBox id="MinDeliveryTime" runat="server" />
<asp:DropDownList id="MinDeliveryTimeUnit" runat="server" />
<asp:TextBox id="MaxDeliveryTime" runat="server" />
<asp:DropDownList id="MaxDeliveryTimeUnit" runat="server" />
<iframe id="ProvisioningDialogContent" runat="server"></iframe>
