<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.RepairServices.SecondPage" CodeBehind="SecondPage.cs" %>
<%@ Register TagPrefix="uc" TagName="SearchPanelSelect" Src="~/Controls/Search/SearchPanelSelect.ascx" %>
<uc:SearchPanelSelect id="searchPanelSelect" runat="server" />
