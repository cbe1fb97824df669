<%@ WebHandler Language="C#" Class="Valnonex.Web.AttachmentHandler.AttachmentHandler" %>
