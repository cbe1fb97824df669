<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings.Summary" CodeBehind="Summary.ascx.cs" %>
<asp:DropDownList id="AccountingDropDown" runat="server" />
<asp:CheckBox id="ShowPreviewCheckBox" runat="server" />
