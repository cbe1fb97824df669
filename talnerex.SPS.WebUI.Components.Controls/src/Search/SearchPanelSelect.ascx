<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Search.SearchPanelSelect" CodeBehind="SearchPanelSelect.ascx.cs" %>
<%@ Register TagPrefix="uc" TagName="SearchPanel" Src="~/Controls/Search/SearchPanel.ascx" %>
<%@ Register TagPrefix="uc" TagName="MainToolbar" Src="~/Controls/Toolbars/MainToolbar.ascx" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Menues" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="BrowseObjSelect" Src="~/Controls/BrowseObjects/BrowseObjSelect.ascx" %>
<uc:SearchPanel id="searchPanel" runat="server" />
<uc:MainToolbar id="tlbNewObject" runat="server" />
<c1:NewPopupMenu id="newPopupMenu" runat="server" />
<uc:BrowseObjSelect id="browseSelect" runat="server" />
