<%@ WebHandler Language="C#" Class="talnerex.SPS.WebUI.Components.Controls.History.HistoryAsyncHandler" CodeBehind="HistoryAsyncHandler.cs" %>
