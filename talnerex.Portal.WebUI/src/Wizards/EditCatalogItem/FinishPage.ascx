<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.EditCatalogItem.FinishPage" CodeBehind="FinishPage.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.DropDownLists" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:ObjectLink id="ServiceLink" runat="server" />
<c1:ObjectLink id="CatalogLink" runat="server" />
<asp:CheckBox id="ServiceVisible" runat="server" />
<asp:CheckBox id="CustomPriceId" runat="server" />
<asp:Panel id="ElementServiceDisplayId" runat="server">
<c2:DropDownPickupList id="PaymentInSet" runat="server" />
<c1:CurrencyEditor id="ChargeInSet" runat="server" />
</asp:Panel>
<asp:Panel id="ServiceDisplayId" runat="server">
<c2:DropDownPickupList id="PaymentMethod" runat="server" />
<c2:DropDownPickupList id="PaymentCycle" runat="server" />
<c1:CurrencyEditor id="Amount" runat="server" />
<c1:CurrencyEditor id="InstallationCharge" runat="server" />
<c1:CurrencyEditor id="RepairCharge" runat="server" />
<c1:CurrencyEditor id="UninstallationCharge" runat="server" />
</asp:Panel>
