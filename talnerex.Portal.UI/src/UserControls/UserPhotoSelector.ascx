<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.UserPhotoSelector" CodeBehind="UserPhotoSelector.ascx.cs" %>
<%@ Register TagPrefix="uc" TagName="UserPhotoUpload" Src="~/Portal/UserControls/UserPhotoUpload.ascx" %>
<input type="hidden" id="SelectedUserPhotoHidden" runat="server" />
<asp:ImageButton id="UserPhoto" runat="server" />
<input type="hidden" id="UserPhotoUploadFolder" runat="server" />
<uc:UserPhotoUpload id="uploadPhoto" runat="server" />
