<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.KBArticleActions" CodeBehind="KBArticleActions.ascx.cs" %>
<%@ Register TagPrefix="uc" TagName="RateDialog" Src="~/Portal/UserControls/RateDialog.ascx" %>
<uc:RateDialog id="rateDialog" runat="server" />
