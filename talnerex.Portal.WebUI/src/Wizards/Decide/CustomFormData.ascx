<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.Decide.CustomFormData" CodeBehind="CustomFormData.cs" %>
<table id="FormContainer" runat="server"></table>
