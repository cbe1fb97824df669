<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.HeaderNavigation" CodeBehind="HeaderNavigation.ascx.cs" %>
<table id="mainTable" runat="server">
  <tr>
    <td id="shoppingCartPlaceHolder" runat="server"><a id="ShoppingCartImgContainer" runat="server"><asp:Image id="imgShoppingCart" runat="server" /></a></td>
    <td id="Td1" runat="server"><a id="CartItemsLink" runat="server"><span id="CartItemsContainer" runat="server"></span><asp:Image id="Image1" runat="server" /></a></td>
    <td id="languagePlaceHolder" runat="server"><asp:Image id="imgLanguage" runat="server" /><a id="languageLink" runat="server"></a><portal:DropDownMenu id="dropDownMenu1" runat="server" /></td>
    <td id="LogoutUserImageCell" runat="server"><asp:Image id="imgUser" runat="server" /><a id="UserNameContainer" runat="server"></a> <a id="LogoutUserAnchor" runat="server"></a></td>
  </tr>
</table>
