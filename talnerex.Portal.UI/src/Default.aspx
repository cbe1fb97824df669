<%@ Page Language="C#" Inherits="talnerex.Portal.UI.Default" CodeBehind="Default.cs" %>
