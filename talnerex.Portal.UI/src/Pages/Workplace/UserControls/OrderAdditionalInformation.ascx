<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.OrderAdditionalInformation" CodeBehind="OrderAdditionalInformation.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="CatalogPopups" Src="~/Portal/Pages/Catalog/UserControls/CatalogPopups.ascx" %>
<uc:CatalogPopups id="CatalogPopups" runat="server" />
<asp:Image id="Img" runat="server" />
<a id="AdditionalOrderInformationLink" runat="server"></a>
<c1:Panel id="OrderAdditionalInformationPanel" runat="server" />
<table id="mainTable" runat="server"></table>
