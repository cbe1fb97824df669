<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.UnassignServices.SecondPage" CodeBehind="SecondPage.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="SearchPanelSelect" Src="~/Controls/Search/SearchPanelSelect.ascx" %>
<uc:SearchPanelSelect id="searchPanelSelect" runat="server" />
