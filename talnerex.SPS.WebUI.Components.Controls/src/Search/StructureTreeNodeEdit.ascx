<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Search.StructureTreeNodeEdit" CodeBehind="StructureTreeNodeEdit.aspx.cs" %>
<asp:TextBox id="tbNodeName" runat="server" />
<asp:TextBox id="tbPosition" runat="server" />
<asp:TextBox id="tbWhereClause" runat="server" />
