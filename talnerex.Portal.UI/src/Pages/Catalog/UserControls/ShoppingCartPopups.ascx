<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Catalog.UserControls.ShoppingCartPopups" CodeBehind="ShoppingCartPopups.cs" %>
