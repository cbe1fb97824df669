<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.UserControls.ChangeApprovalsList" CodeBehind="ChangeApprovalsList.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:PagedDataList id="ChangesDataList" runat="server" />
