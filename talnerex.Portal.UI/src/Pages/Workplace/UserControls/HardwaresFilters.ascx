<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.HardwaresFilters" CodeBehind="HardwaresFilters.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:Panel id="hardwaresFiltersPanel" runat="server" />
<c1:PortalDropDown id="hardwaresTypes" runat="server" />
<asp:TextBox id="tbModel" runat="server" />
<c1:PortalButton id="buttonSearch" runat="server" />
<c2:TextBoxLink id="costCenter" runat="server" />
<c2:TextBoxLink id="workplace" runat="server" />
<table id="mainTable" runat="server"></table>
