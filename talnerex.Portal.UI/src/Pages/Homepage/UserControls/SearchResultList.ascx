<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.UserControls.SearchResultList" CodeBehind="SearchResultList.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<table id="mainTable" runat="server"></table>
<c1:PagedDataList id="itemPagedList" runat="server" />
<c1:Confirmation id="ErrorSearchID" runat="server" />
