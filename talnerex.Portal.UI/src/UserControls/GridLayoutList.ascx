<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.GridLayoutList" CodeBehind="GridLayoutList.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:PortalDropDown id="ciTypesDropDown" runat="server" />
<table id="mainTable" runat="server"></table>
<c1:PagedDataList id="listItems" runat="server" />
<c1:Popup id="SelectCITypeToCreatePopup" runat="server" />
