<%@ WebHandler Language="C#" Class="talnerex.SPS.WebUI.Components.Forms.Global.UserPhoto" CodeBehind="UserPhoto.ashx.cs" %>
