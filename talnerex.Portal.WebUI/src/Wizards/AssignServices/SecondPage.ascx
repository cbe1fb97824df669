<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.AssignServices.SecondPage" CodeBehind="SecondPage.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.Portal.WebUI.Wizards.AssignServices" Assembly="talnerex.Portal.WebUI" %>
<%@ Register TagPrefix="uc" TagName="SearchPanel" Src="~/Controls/Search/SearchPanel.ascx" %>
<table><tr id="TrCatalogSelection" runat="server"><td><c1:TextBoxLink id="TextBoxLinkCatalog" runat="server" /></td></tr></table>
<uc:SearchPanel id="searchPanel" runat="server" />
<c2:ServicesGrid id="AssignServicesGrid" runat="server" />
