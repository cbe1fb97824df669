<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.CombineSearchTypes" CodeBehind="CombineSearchTypes.ascx.cs" %>
<input type="radio" id="radioSearchAnd" runat="server" />
<input type="radio" id="radioSearchOR" runat="server" />
<input type="radio" id="radioSearchExact" runat="server" />
<table id="mainTable" runat="server"></table>
