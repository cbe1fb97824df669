<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SVCServiceType.Stock" CodeBehind="Stock.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="RelatedItemsList" Src="ReletedItemsList_SVC_ServiceType.ascx" %>
<asp:RadioButton id="SkuRadioButton" runat="server" AutoPostBack="true" GroupName="Assets" />
<c1:TextBoxLink id="SPSArticleClassBaseSKU" runat="server" />
<asp:RadioButton id="SoftwareRadioButton" runat="server" AutoPostBack="true" GroupName="Assets" />
<c1:TextBoxLink id="SPSArticleClassBaseSoftware" runat="server" />
<c1:TextBoxLink id="SupplierTextBoxLink" runat="server" />
<uc:RelatedItemsList id="RelatedItemsListControl" runat="server" />
