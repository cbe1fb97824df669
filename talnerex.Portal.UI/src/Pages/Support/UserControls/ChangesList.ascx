<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.ChangesList" CodeBehind="ChangesList.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:PagedDataList id="ChangesDataList" runat="server" />
