<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.KBArticlesList" CodeBehind="KBArticlesList.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:PagedDataList id="kbArticlesList" runat="server" />
<table id="mainTable" runat="server"></table>
