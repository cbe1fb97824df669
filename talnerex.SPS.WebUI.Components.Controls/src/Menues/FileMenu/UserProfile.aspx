<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Menues.FileMenu.UserProfile" CodeBehind="UserProfile.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.ComboBoxes" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <c1:RadScriptManager id="ScriptManager" runat="server" />
  <c1:ImagedComboBox id="Language" runat="server" />
  <asp:DropDownList id="Currency" runat="server" />
  <c1:ImagedComboBox id="MailLanguage" runat="server" />
  <asp:DropDownList id="MailSignature" runat="server" DataMember="SVMEmailSignatureClassBase" DataValueField="ID" DataTextField="Name" />
  <asp:DropDownList id="ResultsPerPage" runat="server" />
  <asp:DropDownList id="WorkingDayStart" runat="server" />
  <asp:DropDownList id="WorkingDayEnd" runat="server" />
  <asp:ImageButton id="UserPhoto" runat="server" />
  <input type="hidden" id="UserPhotoUploadFolder" runat="server" />
  <div id="DetailsTable" runat="server"></div>
  <asp:Button id="btnReset" runat="server" OnClick="btnReset_Click" />
</form>
</body>
</html>
