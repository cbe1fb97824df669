<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.BoundControls.SpsControlContainer" CodeBehind="SpsControlContainer.cs" %>
