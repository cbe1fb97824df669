<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Search.SearchPanel" CodeBehind="SearchPanel.cs" %>
<%@ Register TagPrefix="uc" TagName="SearchArea" Src="~/Controls/Search/SearchArea.ascx" %>
<uc:SearchArea id="searchArea" runat="server" />
